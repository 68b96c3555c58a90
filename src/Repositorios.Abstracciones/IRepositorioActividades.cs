/*
 * Defines the storage contract for a scenario's activities. DameActividadesAsync reads them as
 * Actividad records, and EliminaCargasAsync and CreaCargaAsync delete and add an activity's time
 * loads, one load per call. Carga holds the same start, end and hours that CreaCargaAsync takes.
 */
using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las actividades de los escenarios y de sus cargas.
    /// </summary>
    public interface IRepositorioActividades
    {
        public record Actividad
        {
            /// <summary>
            /// Cod and TareaCod are required, so every object initializer must set both or the code
            /// does not compile.
            /// </summary>
            public required string Cod { get; init; }
            public required string TareaCod { get; init; }
            public string? PreviaCod { get; init; }
            public string? SiguienteCod { get; init; }
            public DateTime? Plazo { get; init; }
            public bool Bloqueada { get; init; }
            public DateTime? InicioMin { get; init; }
            public DateTime? InicioMax { get; init; }
            public DateTime? FinalMin { get; init; }
            public DateTime? FinalMax { get; init; }
            /// <summary>Tareas de las que depende, por su código.</summary>
            public Dependencia[] Dependencias { get; init; } = [];
            /// <summary>Tareas que dependen de esta, por su código.</summary>
            public Dependencia[] Dependientes { get; init; } = [];
            /// <summary>
            /// Collection properties default to empty arrays, so an unset collection reads as empty
            /// rather than null; record equality compares these arrays by reference, not by
            /// content.
            /// </summary>
            public RecursoDeActividad[] Recursos { get; init; } = [];
            public SubtareaDeActividad[] Subtareas { get; init; } = [];
            public ArticuloDeActividad[] Consumos { get; init; } = [];
            public ArticuloDeActividad[] Productos { get; init; } = [];
            public Carga[] Cargas { get; init; } = [];
        }

        public record Dependencia(string Cod);
        public record RecursoDeActividad(string RecursoCod);
        public record SubtareaDeActividad(TipoSubtarea Tipo, decimal Horas);
        public record ArticuloDeActividad(string ArticuloCod);
        public record Carga(DateTime Inicio, DateTime Final, decimal Horas);

        /// <summary>
        /// All eleven options are positional bools, so swapping two arguments still compiles; named
        /// arguments make a wrong order visible.
        /// </summary>
        Task<Actividad[]> DameActividadesAsync(string p_escenarioCod, bool p_conDependencias, bool p_conDependientes, bool p_conRecursos, bool p_conOpciones, bool p_conSubtareas, bool p_conConsumos, bool p_conProductos, bool p_conCargas, bool p_conGrupos, bool p_conAvisos);
        Task EliminaCargasAsync(string p_actividadCod);
        Task CreaCargaAsync(string p_actividadCod, DateTime p_inicio, DateTime p_final, decimal p_horas);
    }
}
