namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de los artículos de las planificaciones.
    /// </summary>
    public interface IRepositorioArticulos
    {
        Task<string> CreaArticuloAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_unidad);
    }
}
