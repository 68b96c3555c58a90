/*
 * Holds the settings for data generation as pairs of minimum and maximum bounds, each pair with a
 * default value, plus a planning code. The class only stores these values and checks nothing, so a
 * caller can set a minimum above its maximum.
 */
namespace Dalrazo.Planner.Api.Algoritmos.GeneracionDeDatos
{
    public class OpcionesGeneracionDeDatos
    {
        /// <summary>
        /// It has no initializer, so it stays null until a caller sets it.
        /// </summary>
        public string PlanificacionCod { get; set; }
        public int TareasMin { get; set; } = 32;
        public int TareasMax { get; set; } = 40;
        public int RecursosMin { get; set; } = 5;
        public int RecursosMax { get; set; } = 10;
        public int ArticulosMin {  get; set; } = 5;
        public int ArticulosMax {  get; set; } = 10;
        public int RecursosTareaMin { get; set; } = 1;
        public int RecursosTareaMax { get; set; } = 3;
        /// <summary>
        /// It has no initializer, so it defaults to 0, and the default range is 0 to 2.
        /// </summary>
        public int RecursosAlternativosTareaMin { get; set; }
        public int RecursosAlternativosTareaMax { get; set; } = 2;
        public int CapacidadDiariaMin { get; set; } = 4;
        public int CapacidadDiariaMax { get; set; } = 10;
        public int TiempoUnicoTareaMin { get; set; } = 1;
        public int TiempoUnicoTareaMax { get; set; } = 20;
        /// <summary>
        /// It defaults to 0, so the default range is 0 to 1, like the daily time pair below.
        /// </summary>
        public int TiempoInicialTareaMin { get; set; }
        public int TiempoInicialTareaMax { get; set; } = 1;
        public int TiempoDiarioTareaMin { get; set; }
        public int TiempoDiarioTareaMax { get; set; } = 1;
        /// <summary>
        /// It defaults to 0, so the default range is 0 to 3.
        /// </summary>
        public int ConsumosTareaMin { get; set; }
        public int ConsumosTareaMax { get; set; } = 3;
        public int CantidadConsumosTareaMin { get; set; } = 1;
        public int CantidadConsumosTareaMax { get; set; } = 10;
        /// <summary>
        /// It defaults to 0, so the default range is 0 to 1.
        /// </summary>
        public int ProductosTareaMin { get; set; }
        public int ProductosTareaMax { get; set; } = 1;
        public int CantidadProductosTareaMin { get; set; } = 1;
        public int CantidadProductosTareaMax { get; set; } = 10;
    }
}
