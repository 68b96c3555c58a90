using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las configuraciones de las planificaciones.
    /// </summary>
    public interface IRepositorioConfiguraciones
    {
        public record Configuracion(bool Particion, ModoCalculo Modo);

        Task<Configuracion?> DameConfiguracionAsync(string p_configuracionCod);
    }
}
