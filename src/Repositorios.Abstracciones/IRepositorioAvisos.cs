/*
 * Declares reading, deleting and creating a scenario's warnings. An Aviso carries the code that
 * EliminaAvisoAsync takes, its type, and the optional task, resource or article it refers to.
 */
using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de los avisos de los escenarios.
    /// </summary>
    public interface IRepositorioAvisos
    {
        public record Aviso(string Cod, TipoAviso Tipo, string? TareaCod, string? RecursoCod, string? ArticuloCod);

        Task<Aviso[]> DameAvisosAsync(string p_escenarioCod);
        Task EliminaAvisoAsync(string p_avisoCod);
        /// <summary>
        /// CreaAvisoAsync also takes a date and a reviewed flag, which Aviso does not carry back.
        /// </summary>
        Task CreaAvisoAsync(string p_escenarioCod, TipoAviso p_tipo, string? p_tareaCod, string? p_recursoCod, string? p_articuloCod, DateTime p_fecha, bool p_revisado);
    }
}
