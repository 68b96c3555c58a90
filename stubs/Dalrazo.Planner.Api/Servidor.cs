// Stand-in del servidor Planner API y de su capa de datos: construye los servicios como lo hace el anfitrión al cargar el módulo.
using System.Reflection;
using Dalrazo.Bd.Servicios;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Planner.Api.Algoritmos;
using Dalrazo.Planner.Api.Repositorios;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dalrazo.Planner.Api
{
    public static class Servidor
    {
        /// <summary>
        /// Registra los servicios del módulo por su atributo [Servicio], configura el módulo y la capa de datos sobre el almacén.
        /// </summary>
        public static IHost CreaHost(Almacen p_almacen)
        {
            HostApplicationBuilder v_constructor = Host.CreateApplicationBuilder();
            foreach (Type v_tipo in typeof(Modulo).Assembly.GetTypes())
            {
                if (v_tipo.GetCustomAttribute<ServicioAttribute>() is not { } v_servicio)
                {
                    continue;
                }
                v_constructor.Services.Add(new ServiceDescriptor(v_servicio.Tipo, v_tipo, v_servicio.Inyeccion));
                foreach (Type v_interfaz in v_tipo.GetInterfaces())
                {
                    v_constructor.Services.Add(new ServiceDescriptor(v_interfaz, v_tipo, v_servicio.Inyeccion));
                }
            }
            Modulo v_modulo = new();
            v_modulo.ConfiguraServicios(new ProveedorDeOpcionesDeInyeccion(), v_constructor.Configuration, v_constructor.Environment.EnvironmentName);

            v_constructor.Services.AddSingleton(p_almacen);
            v_constructor.Services.AddSingleton<IProveedorDeUnidadesDeTrabajo, ProveedorDeUnidadesDeTrabajo>();
            v_constructor.Services.AddSingleton<IRepositorioPlanificaciones, RepositorioPlanificaciones>();
            v_constructor.Services.AddSingleton<IRepositorioConfiguraciones, RepositorioConfiguraciones>();
            v_constructor.Services.AddSingleton<IRepositorioCategorias, RepositorioCategorias>();
            v_constructor.Services.AddSingleton<IRepositorioSubtareas, RepositorioSubtareas>();
            v_constructor.Services.AddSingleton<IRepositorioActividades, RepositorioActividades>();
            v_constructor.Services.AddSingleton<IRepositorioRecursos, RepositorioRecursos>();
            v_constructor.Services.AddSingleton<IRepositorioTareas, RepositorioTareas>();
            v_constructor.Services.AddSingleton<IRepositorioAvisos, RepositorioAvisos>();
            v_constructor.Services.AddSingleton<IRepositorioGrupos, RepositorioGrupos>();
            v_constructor.Services.AddSingleton<IRepositorioArticulos, RepositorioArticulos>();

            IHost v_host = v_constructor.Build();
            v_modulo.ConfiguraAplicacion(new ProveedorDeOpcionesDeConfiguracion(), v_host.Services.GetRequiredService<IHostEnvironment>());
            return v_host;
        }
    }
}
