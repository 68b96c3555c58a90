/*
 * Pairs a TipoSubtarea with a Tiempo value; both are set once in the constructor and are read-only
 * afterwards.
 */
namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    internal class Subtarea
    {
        public Subtarea(Dalrazo.Planner.Api.Abstracciones.Modelos.TipoSubtarea tipo, double tiempo)
        {
            Tipo = tipo;
            Tiempo = tiempo;
        }
        public Dalrazo.Planner.Api.Abstracciones.Modelos.TipoSubtarea Tipo { get; }
        public double Tiempo { get; }
    }
}
