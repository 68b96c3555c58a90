namespace Dalrazo.Planner.Api.Abstracciones.Modelos
{
    /// <summary>
    /// Tipo de tiempo que aporta una subtarea a su tarea.
    /// </summary>
    public enum TipoSubtarea
    {
        Unico,
        Diario,
        Inicial
    }
}
