namespace Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios
{
    /// <summary>
    /// Lleva los datos entre la base de datos y el algoritmo de planificación.
    /// </summary>
    public interface IIntegrador
    {
        Task AplicaEscenarioAsync(string p_escenario_cod, CancellationToken p_tokenCancelacion);
        Task RecargaPlanificacionAsync(string p_planificacion_cod, CancellationToken p_tokenCancelacion);
    }
}
