namespace Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios
{
    /// <summary>
    /// Replanifica los escenarios de una planificación y guarda sus cargas y avisos.
    /// </summary>
    public interface IPlanificador
    {
        Task ReplanificaActividadAsync(string p_planificacion_cod, string p_escenario_cod, string p_actividad_cod, CancellationToken p_tokenCancelacion);
        Task ReplanificaEscenarioAsync(string p_planificacion_cod, string p_escenario_cod, CancellationToken p_tokenCancelacion);
        Task AplicaEscenarioAsync(string p_escenario_cod, CancellationToken p_tokenCancelacion);
        Task RecargaPlanificacionAsync(string p_planificacion_cod, CancellationToken p_tokenCancelacion);
    }
}
