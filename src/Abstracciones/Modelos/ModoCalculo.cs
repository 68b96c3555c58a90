namespace Dalrazo.Planner.Api.Abstracciones.Modelos
{
    /// <summary>
    /// Sentido en el que se replanifican las actividades.
    /// </summary>
    public enum ModoCalculo
    {
        Atras,
        Adelante
    }
}
