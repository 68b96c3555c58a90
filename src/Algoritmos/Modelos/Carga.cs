/*
 * Pairs an interval with the capacity slot it is placed in; both are set once.
 */
namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    internal class Carga
    {
        public Carga(Lapso p_lapso, Capacidad p_capacidad)
        {
            Capacidad = p_capacidad;
            Lapso = p_lapso;
        }

        public Lapso Lapso { get; }

        public Capacidad Capacidad { get; }
    }
}
