/*
 * Carries two settings, the PermitirDividir flag and a ModoCalculo value.
 */
namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    internal class Opciones
    {
        public bool PermitirDividir { get; set; }
        public Dalrazo.Planner.Api.Abstracciones.Modelos.ModoCalculo ModoCalculo { get; set; }
    }
}
