using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las subtareas de las configuraciones.
    /// </summary>
    public interface IRepositorioSubtareas
    {
        public record Subtarea(string Cod, TipoSubtarea Tipo);

        Task<Subtarea[]> DameSubtareasAsync(string p_configuracionCod);
    }
}
