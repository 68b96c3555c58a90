using Dalrazo.Planner.Api.Abstracciones.Modelos;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    /// <summary>
    /// Tarea adaptada a las necesidades de la planificación.
    /// </summary>
    internal class Tarea
    {
        /// <summary>
        /// Guards cargasReales, the per-resource lists and cargasAplicadas. AsignaCargas and
        /// EliminaCargas call other locking methods while holding it, which works because a C# lock
        /// is reentrant on the same thread.
        /// </summary>
        private readonly object locker = new object();

        private readonly DateTime? plazo;
        private readonly IEnumerable<Tarea> dependencias;
        private readonly bool bloqueada;
        private readonly DateTime? inicioMin;
        private readonly DateTime? inicioMax;
        private readonly DateTime? finMin;
        private readonly DateTime? finMax;

        private readonly Dictionary<Recurso, List<Carga>> cargas;

        private readonly double tiempoUnico;
        private readonly double tiempoDiario;
        private readonly double tiempoInicial;

        private readonly List<Lapso> cargasReales = new List<Lapso>();
        /// <summary>
        /// Tracks whether the loads in cargas are currently placed on their capacities, so applying
        /// or removing them twice does not double-count.
        /// </summary>
        private bool cargasAplicadas = false;


        public Tarea(
            string p_actividadCod,
            string p_tareaCod,
            DateTime? p_plazo,
            IEnumerable<Tarea> p_dependencias,
            IEnumerable<Recurso> p_recursos,
            IEnumerable<Subtarea> p_subtareas,
            bool p_bloqueada,
            DateTime? p_inicioMin = null,
                DateTime? p_inicioMax = null,
                DateTime? p_finMin = null,
                DateTime? p_finMax = null)

        {
            ActividadCod = p_actividadCod;
            TareaCod = p_tareaCod;
            plazo = p_plazo;
            dependencias = p_dependencias;
            bloqueada = p_bloqueada;
            // Fixes the resource set for the task's lifetime. ToDictionary throws on a duplicate
            // resource, and AsignaCargas can only receive loads for resources listed here.
            cargas = p_recursos.ToDictionary(p_recurso => p_recurso, p_recurso => new List<Carga>());
            inicioMin = p_inicioMin;
            inicioMax = p_inicioMax;
            finMin = p_finMin;
            finMax = p_finMax;
            // Subtask times are summed by type, and types other than these three are ignored. For
            // example, two Unico subtasks of 2 and 3 give a tiempoUnico of 5.
            tiempoUnico = p_subtareas.Where(p_subtarea => p_subtarea.Tipo == TipoSubtarea.Unico).Sum(p_subtarea => p_subtarea.Tiempo);
            tiempoDiario = p_subtareas.Where(p_subtarea => p_subtarea.Tipo == TipoSubtarea.Diario).Sum(p_subtarea => p_subtarea.Tiempo);
            tiempoInicial = p_subtareas.Where(p_subtarea => p_subtarea.Tipo == TipoSubtarea.Inicial).Sum(p_subtarea => p_subtarea.Tiempo);
        }

        /// <summary>
        /// Tiempo de realización único, no diario.
        /// </summary>
        public double TiempoUnico => tiempoUnico;
        /// <summary>
        /// Tiempo diario del número de recursos que intervienen.
        /// </summary>
        public double TiempoDiario => tiempoDiario;
        /// <summary>
        /// Tiempo inicial para el cálculo de la duración.
        /// </summary>
        public double TiempoInicial => tiempoInicial;

        /// <summary>
        /// Plazo límite de la tarea para él cálculo del CPM.
        /// </summary>
        public DateTime? Plazo => plazo;

        public string TareaCod { get; }
        public string ActividadCod { get; }

        /// <summary>
        /// Si está bloqueada
        /// </summary>
        public bool Bloqueada => bloqueada;

        /// <summary>
        /// Si las fechas de inicio máxima y mínima son iguales, la tarea tiene
        /// un inicio fijo, no se le aplican cargas sobre los recursos, sino que
        /// hereda las características de estos sin cargarlos.
        /// </summary>
        [MemberNotNullWhen(true, nameof(InicioMin))]
        [MemberNotNullWhen(true, nameof(InicioMax))]
        public bool LimiteInicialFijo => InicioMin == InicioMax && InicioMax != null;

        /// <summary>
        /// Si las fechas de fin máxima y mínima son iguales, la tarea tiene
        /// un final fijo, no se le aplican cargas sobre los recursos, sino que
        /// hereda las características de estos sin cargarlos.
        /// </summary>
        [MemberNotNullWhen(true, nameof(FinMin))]
        [MemberNotNullWhen(true, nameof(FinMax))]
        public bool LimiteFinalFijo => FinMin == FinMax && FinMax != null;

        /// <summary>
        /// Lista de tareas que son dependencias de esta.
        /// </summary>
        internal IEnumerable<Tarea> Dependencias => dependencias;

        /// <summary>
        /// Inicio de la primera capacidad de cada uno de los recursos que intervienen en la tarea.
        /// </summary>
        public DateTime? InicioPrimeraCapacidad
        {
            get
            {
                // Null when there are no resources or any resource lacks a capacity. Otherwise it
                // is the earliest first-capacity start across all resources.
                return cargas.Count == 0 || cargas.Keys.Any(r => r.PrimeraCapacidad == null) ? null : cargas.Keys.Min(r => r.PrimeraCapacidad.Lapso.FechaInicio);
            }
        }

        /// <summary>
        /// Fin de la última capacidad de cada uno de los recursos que intervienen en la tarea.
        /// </summary>
        public DateTime? FinUltimaCapacidad
        {
            get
            {
                return cargas.Count == 0 || cargas.Keys.Any(r => r.UltimaCapacidad == null) ? null : cargas.Keys.Max(r => r.UltimaCapacidad.Lapso.FechaFin);
            }
        }

        /// <summary>
        /// Inicio de la tarea, en concreto del primer día laborable.
        /// </summary>
        public DateTime? Inicio => cargasReales.Min(p_carga => (DateTime?)p_carga.FechaInicio);

        /// <summary>
        /// Fin de la tarea, en concreto del último día laboral.
        /// </summary>
        public DateTime? Fin => cargasReales.Max(p_carga => (DateTime?)p_carga.FechaFin);

        /// <summary>
        /// Horas de carga de la tarea.
        /// </summary>
        public double HorasDeCarga => cargasReales.Sum(p_carga => p_carga.Horas);

        /// <summary>
        /// Cargas que se le aplicaran a los recursos.
        /// </summary>
        public IEnumerable<Lapso> CargasReales => cargasReales;

        /// <summary>
        /// Lista de Cargas que intervienen en la tarea actual, cada carga pertenece a un
        /// recurso en concreto.
        /// </summary>
        public IReadOnlyDictionary<Recurso, List<Carga>> CargasDeRecursos => cargas;

        /// <summary>
        /// Lista de recursos vinculados con la tarea actual, estos recursos son los
        /// que se le aplicarán a la tarea actual a través de las cargas. En caso de
        /// que la posición de inicio y fin esté fijada, la tarea heredará las características
        /// de estos sin cargarle nada.
        /// </summary>
        internal IEnumerable<Recurso> Recursos => cargas.Keys;

        /// <summary>
        /// Inicio mínimo posible que podría tomar la tarea.
        /// </summary>
        public DateTime? InicioMin => inicioMin;
        /// <summary>
        /// Inicio máximo posible que podría tomar la tarea.
        /// </summary>
        public DateTime? InicioMax => inicioMax;
        /// <summary>
        /// Fin mínimo posible que podría tomar la tarea.
        /// </summary>
        public DateTime? FinMin => finMin;
        /// <summary>
        /// Fin máximo posible que podría tomar la tarea.
        /// </summary>
        public DateTime? FinMax => finMax;

        /// <summary>
        /// Aplica y elimina cargas de las capacidades de los recursos conforme se van estableciendo las cargas.
        /// </summary>
        /// <param name="p_cargas">Fechas en las que se aplicarán las cargas desde el punto de vista de la tarea.</param>
        /// <param name="p_cargasPorRecurso"> Cargas que apicará cada recurso, siempre es el mismo número de cargas para cada recurso.</param>
        public void AsignaCargas(
            IEnumerable<Lapso> p_cargas,
            IEnumerable<KeyValuePair<Recurso, IEnumerable<Carga>>> p_cargasPorRecurso)
        {
            lock (locker)
            {
                // Removes the previous loads from the capacities before the lists are replaced,
                // otherwise they would stay applied. The new loads are only stored here, and
                // AplicaCargas must be called to place them.
                EliminaCargas();
                
                // Actualizar listado de cargas.
                cargasReales.AddRange(p_cargas);
                // Actualizar listado de cargas por recurso.
                foreach (var l_carga in p_cargasPorRecurso)
                    cargas[l_carga.Key].AddRange(l_carga.Value);
            }
        }

        /// <summary>
        /// Aplica las cargas.
        /// </summary>
        public void AplicaCargas()
        {
            lock (locker)
            {
                // A repeated call returns here, so each load is placed on its capacity only once.
                if (cargasAplicadas)
                    return;

                foreach (var l_carga in cargas)
                    foreach (var carga in l_carga.Value)
                        carga.Capacidad.MeteCarga(carga.Lapso);

                cargasAplicadas = true;
            }
        }

        /// <summary>
        /// DesAplica las cargas.
        /// </summary>
        public void DesaplicaCargas()
        {
            lock (locker)
            {
                // Only loads that were actually applied are removed from the capacities.
                if (cargasAplicadas == false)
                    return;

                foreach (var l_carga in cargas)
                    foreach (var carga in l_carga.Value)
                        carga.Capacidad.SacaCarga(carga.Lapso);

                cargasAplicadas = false;
            }
        }

        /// <summary>
        /// Elimina las cargas de las capacidades de los recursos conforme se van estableciendo las cargas.
        /// </summary>
        public void EliminaCargas()
        {
            lock (locker)
            {
                // Must run before the lists are cleared, because removing the loads from the
                // capacities needs the current lists.
                DesaplicaCargas();
                
                // Eliminar de list de cargas.
                cargasReales.Clear();
                // Eliminar de listado de cargas por recurso.
                foreach (var l_cargasPorRecurso in cargas)
                    cargas[l_cargasPorRecurso.Key].Clear();
            }
        }
    }
}
