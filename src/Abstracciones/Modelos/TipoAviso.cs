namespace Dalrazo.Planner.Api.Abstracciones.Modelos
{
    /// <summary>
    /// Tipo de los avisos que deja una replanificación.
    /// </summary>
    public enum TipoAviso
    {
        SinFin,
        SuperaPlazo,
        ComienzaAntesDeDependencia,
        Interferencia
    }
}
