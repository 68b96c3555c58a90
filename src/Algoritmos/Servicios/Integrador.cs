/*
 * Fills an empty planning with generated sample data by passing a fixed set of generation bounds,
 * the "Datos" unit of work and every injected repository to the generator. The repositories and
 * the unit of work are captured at construction and reused by RecargaPlanificacionAsync. When the
 * planning already has tasks, the reload only waits fifteen seconds. Scenario application also
 * only waits fifteen seconds.
 */
using Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Bd.Servicios;
using System;
using System.Threading.Tasks;
using System.Threading;

using Dalrazo.Filtros;

namespace Dalrazo.Planner.Api.Algoritmos.Servicios
{
	/// <summary>
	/// Servicio encargado de recoger los datos necesarios de la BBDD y traducirlos a objetos que soporten el algoritmo de planificación especificado.
	/// </summary>
	[Servicio(typeof(Integrador), Microsoft.Extensions.DependencyInjection.ServiceLifetime.Scoped)]
	public class Integrador : IIntegrador
	{				
		private readonly IUnidadDeTrabajo unidadDeTrabajo;
		private readonly IRepositorioPlanificaciones planificaciones;
		private readonly IRepositorioCategorias categorias;
		private readonly IRepositorioRecursos recursos;
		private readonly IRepositorioGrupos grupos; 
		private readonly IRepositorioTareas tareas;
		private readonly IRepositorioSubtareas subtareas;
		private readonly IRepositorioArticulos articulos;	
	
		/// <summary>
		/// Each repository is stored exactly as injected. Only the unit of work is resolved here,
		/// by name, from the provider, so every later call on this instance shares that one unit of
		/// work.
		/// </summary>
		public Integrador(IProveedorDeUnidadesDeTrabajo p_unidadesDeTrabajo, IRepositorioPlanificaciones planificaciones, IRepositorioRecursos recursos, IRepositorioTareas tareas, IRepositorioSubtareas subtareas, IRepositorioCategorias categorias, IRepositorioGrupos grupos, IRepositorioArticulos articulos)
		{
			this.unidadDeTrabajo = p_unidadesDeTrabajo.DameUnidadDeTrabajo("Datos");
			this.planificaciones = planificaciones;
			this.recursos = recursos;
			this.tareas = tareas;
			this.subtareas = subtareas;
			this.categorias = categorias;
			this.grupos = grupos;
			this.articulos = articulos;
		}
		
		/// <summary>
		/// Completes after a fixed fifteen-second wait without reading or writing through any
		/// repository.
		/// </summary>
		public async Task AplicaEscenarioAsync(string p_escenario_cod, CancellationToken p_tokenCancelacion)
		{	
			await Task.Delay(TimeSpan.FromSeconds(15));
		}
		
		/// <summary>
		/// The generator runs only when the task query for this planning returns an empty array.
		/// Any planning whose query returns tasks is left unchanged, and the call just waits
		/// fifteen seconds.
		/// </summary>
		public async Task RecargaPlanificacionAsync(string p_planificacion_cod, CancellationToken p_tokenCancelacion)
		{	
			// Si la planificación está vacía, se generan datos de ejemplo.
			if((await tareas.DameTareasAsync(p_planificacion_cod, Condicion.Crea(), Ordenacion.Crea(), 1, 1)).Length == 0)
			{			
				// Bounds are passed as Min/Max pairs. For example, TareasMin 64 with TareasMax 80,
				// and RecursosMin 5 with RecursosMax 10. The generator receives the same unit of
				// work and repositories that this service holds.
				await Dalrazo.Planner.Api.Algoritmos.GeneracionDeDatos.Utilidades.GenerarDatosDePlanificacion(
					new Dalrazo.Planner.Api.Algoritmos.GeneracionDeDatos.OpcionesGeneracionDeDatos
					{
						PlanificacionCod = p_planificacion_cod,
							
						TareasMin = 64,					TareasMax = 80,
						RecursosMin = 5,				RecursosMax = 10,
						ArticulosMin = 5,				ArticulosMax = 10,
							
						RecursosTareaMin = 1,			RecursosTareaMax = 3,
						RecursosAlternativosTareaMin = 0,RecursosAlternativosTareaMax = 2,
						CapacidadDiariaMin = 4,			CapacidadDiariaMax = 10,
							
						TiempoUnicoTareaMin = 1,		TiempoUnicoTareaMax = 20,
						TiempoInicialTareaMin = 0,		TiempoInicialTareaMax = 1,
						TiempoDiarioTareaMin = 0,		TiempoDiarioTareaMax = 1,
							
						ConsumosTareaMin = 0,			ConsumosTareaMax = 3,
						CantidadConsumosTareaMin = 1,	CantidadConsumosTareaMax = 10,							
						ProductosTareaMin = 0,			ProductosTareaMax = 1,
						CantidadProductosTareaMin = 1,	CantidadProductosTareaMax = 10
					},
					
					unidadDeTrabajo,
					planificaciones,
					categorias,
					grupos,
					tareas,
					subtareas,
					recursos,
					articulos
				);
			}
			else 
				await Task.Delay(TimeSpan.FromSeconds(15));
		}
	}
}
