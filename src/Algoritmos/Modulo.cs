/*
 * Implements IModulo with both hooks left empty, so loading this module registers no services and
 * changes no application configuration.
 */
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;
using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.Hosting;

namespace Dalrazo.Planner.Api.Algoritmos{                   
	
	public class Modulo : IModulo
	{	
		public void ConfiguraServicios(ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, string p_entorno)
		{	
		}
		public void ConfiguraAplicacion(ProveedorDeOpcionesDeConfiguracion p_opciones, IHostEnvironment p_entorno)
		{	
		}
	}
	

}
