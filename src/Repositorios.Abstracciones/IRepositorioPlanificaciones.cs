namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las planificaciones del Planner.
    /// </summary>
    public interface IRepositorioPlanificaciones
    {
        public record Planificacion(string ConfiguracionCod, DateOnly Inicio, DateOnly Fin);

        Task<Planificacion?> DamePlanificacionAsync(string p_planificacionCod);
    }
}
