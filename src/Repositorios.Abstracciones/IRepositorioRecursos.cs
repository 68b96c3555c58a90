/*
 * Declares listing a planning's resources as Recurso records, each with an array of Capacidad
 * periods, plus creating a resource and adding a capacity period to one.
 */
namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de los recursos de las planificaciones y de sus capacidades.
    /// </summary>
    public interface IRepositorioRecursos
    {
        public record Recurso(string Cod, Capacidad[] Capacidades);
        /// <summary>
        /// Capacidad keeps only start and end, so the hours given to CreaCapacidadDeRecursoAsync
        /// are not read back through this record.
        /// </summary>
        public record Capacidad(DateTime Inicio, DateTime Final);

        Task<Recurso[]> DameRecursosAsync(string p_planificacionCod, bool p_conCapacidades);
        Task<string> CreaRecursoAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod);
        Task CreaCapacidadDeRecursoAsync(string p_recursoCod, DateTime p_inicio, DateTime p_final, decimal p_horas);
    }
}
