using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    /// <summary>
    /// Aviso sobre el resultado de una planificación.
    /// </summary>
    internal class Aviso
    {
        /// <summary>
        /// Avisos are matched without it; it names a stored aviso to delete.
        /// </summary>
        public string? Cod { get; set; }
        public TipoAviso Tipo { get; set; }
        public string? TareaCod { get; set; }
        public string? RecursoCod { get; set; }
        public string? ArticuloCod { get; set; }
    }
}
