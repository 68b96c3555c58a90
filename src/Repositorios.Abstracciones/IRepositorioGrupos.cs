namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de los grupos de tareas y de recursos.
    /// </summary>
    public interface IRepositorioGrupos
    {
        Task<string> CreaGrupoAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod);
        Task MeteRecursoEnGrupoAsync(string p_grupoCod, string p_recursoCod);
        Task MeteTareaEnGrupoAsync(string p_grupoCod, string p_tareaCod);
    }
}
