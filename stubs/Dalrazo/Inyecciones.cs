// Stand-in de Dalrazo.Inyecciones (librería del fabricante, que ningún registro sirve): solo lo que llaman el módulo y el programa anfitrión.
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dalrazo.Inyecciones.Atributos
{
    /// <summary>
    /// Marca una clase como servicio que el anfitrión registra con el tiempo de vida indicado.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServicioAttribute(Type p_tipo, ServiceLifetime Inyeccion) : Attribute
    {
        public Type Tipo { get; } = p_tipo;
        public ServiceLifetime Inyeccion { get; } = Inyeccion;
    }
}

namespace Dalrazo.Inyecciones.Configuraciones
{
    /// <summary>
    /// Opciones de inyección que el anfitrión entrega a cada módulo.
    /// </summary>
    public class ProveedorDeOpcionesDeInyeccion
    {
    }

    /// <summary>
    /// Opciones de configuración de la aplicación que el anfitrión entrega a cada módulo.
    /// </summary>
    public class ProveedorDeOpcionesDeConfiguracion
    {
    }
}

namespace Dalrazo.Inyecciones.Modelos
{
    /// <summary>
    /// Módulo que el anfitrión carga.
    /// </summary>
    public interface IModulo
    {
        void ConfiguraServicios(ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, string p_entorno);
        void ConfiguraAplicacion(ProveedorDeOpcionesDeConfiguracion p_opciones, IHostEnvironment p_entorno);
    }
}
