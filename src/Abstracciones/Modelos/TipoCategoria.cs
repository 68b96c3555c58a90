namespace Dalrazo.Planner.Api.Abstracciones.Modelos
{
    /// <summary>
    /// A qué se aplica una categoría.
    /// </summary>
    public enum TipoCategoria
    {
        Tarea,
        Recurso
    }
}
