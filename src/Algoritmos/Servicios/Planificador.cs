/*
 * Replans the loads of a scenario's activities, either all of them or one activity together with
 * those linked to it, and then brings the scenario's stored warnings in line with the result. Each
 * replanning method first reads the planning, its configuration, the activities and the resources
 * inside one unit of work, and turns them into model tasks with their current loads applied. It
 * then runs the scheduling algorithm and the warning calculation outside that unit of work.
 * Finally it writes loads and warnings back in a second unit of work. Tasks are built in the order
 * given by OrdenarPorPrioridadInversa, and dependency lookups only see tasks built earlier in that
 * order.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;

using Dalrazo.Bd.Servicios;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Planner.Api.Abstracciones;
using Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios;
using Dalrazo.Planner.Api.Algoritmos.Modelos;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;
using Actividad = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioActividades.Actividad;
using Aviso = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioAvisos.Aviso;
using Configuracion = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioConfiguraciones.Configuracion;
using Planificacion = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioPlanificaciones.Planificacion;
using Recurso = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioRecursos.Recurso;
using Tarea = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioTareas.Tarea;

namespace Dalrazo.Planner.Api.Algoritmos.Servicios;

/// <summary>
/// With a scoped lifetime there is one instance per scope, so every call on that instance shares
/// the unit of work taken in the constructor.
/// </summary>
[Servicio(typeof(Planificador), Inyeccion: ServiceLifetime.Scoped)]
public class Planificador : IPlanificador
{
	private readonly IUnidadDeTrabajo unidadDeTrabajo;
	private readonly IRepositorioPlanificaciones planificaciones;
	private readonly IRepositorioConfiguraciones configuraciones;
	private readonly IRepositorioActividades actividades;

	private readonly IRepositorioRecursos recursos;

	private readonly IRepositorioTareas tareas;

	private readonly IRepositorioAvisos avisos;

	private readonly IRepositorioSubtareas subtareas;

	private readonly IIntegrador integrador;

	public Planificador(IProveedorDeUnidadesDeTrabajo p_unidadesDeTrabajo, IRepositorioPlanificaciones p_planificaciones, IRepositorioActividades p_actividades, IRepositorioRecursos p_recursos, IRepositorioTareas p_tareas, IRepositorioSubtareas p_subtareas, IRepositorioConfiguraciones p_configuraciones, IRepositorioAvisos p_avisos, IIntegrador p_integrador)
	{
		// The unit of work is chosen by the name "Datos"; the read phase and the save phase of
		// every replanning both run through it.
		unidadDeTrabajo = p_unidadesDeTrabajo.DameUnidadDeTrabajo("Datos");
		planificaciones = p_planificaciones;
		actividades = p_actividades;
		recursos = p_recursos;
		tareas = p_tareas;
		subtareas = p_subtareas;
		configuraciones = p_configuraciones;
		avisos = p_avisos;
		integrador = p_integrador;
	}
	/// <summary>
	/// Lists activities chain by chain: it starts at each activity with no SiguienteCod and follows
	/// PreviaCod back to the start of the chain. For example, A→B→C with C last gives [C, B, A],
	/// and several chains are concatenated in dictionary order. An activity not reachable back from
	/// any chain end is left out, and one reached from two ends is added twice.
	/// </summary>
	private List<Actividad> OrdenarPorPrioridadInversa(IDictionary<string, Actividad> p_actividades)
	{
		List<Actividad> v_resultado = [];
		foreach (Actividad v_actividad in p_actividades.Values.Where(p_actividad => p_actividad.SiguienteCod == null))
		{
			OrdenarPorPrioridadInversa(v_actividad, p_actividades, ref v_resultado);
		}
		return v_resultado;
	}

	/// <summary>
	/// Appends p_actividad, then recurses on its previous activity, one level per link. It throws
	/// KeyNotFoundException if PreviaCod names a code missing from the dictionary.
	/// </summary>
	private void OrdenarPorPrioridadInversa(Actividad p_actividad, IDictionary<string, Actividad> p_actividades, ref List<Actividad> p_resultado)
	{
		p_resultado.Add(p_actividad);
		if (p_actividad.PreviaCod == null)
		{
			return;
		}
		var v_actividad = p_actividades[p_actividad.PreviaCod];
		OrdenarPorPrioridadInversa(v_actividad, p_actividades, ref p_resultado);
	}

	/// <summary>
	/// Replans only the main activity, with the related activities as context and their loads kept
	/// as built. Warnings are recalculated over all kept tasks, but only the main task's loads are
	/// saved. The read phase throws if the planning, its configuration or the activity is missing.
	/// </summary>
	public async Task ReplanificaActividadAsync(string p_planificacion_cod, string p_escenario_cod, string p_actividad_cod, CancellationToken p_tokenCancelacion)
	{
		// Obtenemos los datos
		var (v_tarea, v_tareas, v_avisos, v_opciones) = await this.unidadDeTrabajo.EjecutaAsync(async () =>
		{
			Planificacion? v_planificacion = await this.planificaciones.DamePlanificacionAsync(p_planificacion_cod);
			if (v_planificacion == null)
			{
				throw new Exception("Planificación no encontrada");
			}
			Configuracion? v_configuracion = await this.configuraciones.DameConfiguracionAsync(v_planificacion.ConfiguracionCod);
			if (v_configuracion == null)
			{
				throw new Exception("Configuración no encontrada");
			}

			// Every detail flag is set; ToDictionary throws ArgumentException if two activities
			// share a Cod.
			Actividad[] v_actividades = await this.actividades.DameActividadesAsync(p_escenario_cod, true, true, true, true, true, true, true, true, true, true);
			Dictionary<string, Actividad> v_actividadesDatos = v_actividades.ToDictionary(a => a.Cod, a => a);
			if (!v_actividadesDatos.TryGetValue(p_actividad_cod, out var v_actividadPrincipal))
			{
				throw new Exception("Actividad no encontrada");
			}
			Recurso[] v_recursos = await this.recursos.DameRecursosAsync(p_planificacion_cod, true);
			// Each resource becomes one model resource whose capacity windows are turned into
			// lapsos. That single instance is shared by every task using the resource, and a
			// resource code missing here makes the later indexer throw.
			Dictionary<string, Modelos.Recurso> v_recursosDatos = v_recursos.ToDictionary(a => a.Cod, a => new Modelos.Recurso(a.Cod, Lapso.ALapsos(a.Capacidades.Select(c => (c.Inicio, c.Final)))));
			// Model tasks are grouped by TareaCod, since one task can have several activities.
			// Dependencies are resolved through this map, which only holds tasks built so far.
			Dictionary<string, List<Modelos.Tarea>> v_actividadesDict = [];
			Modelos.Tarea? v_tareaPrincipal = null;
			foreach (Actividad v_actividad in OrdenarPorPrioridadInversa(v_actividadesDatos))
			{
				// The main activity is always kept. Any other is kept only if it shares a
				// resource, is a dependency or a dependent of the main one by task code, or
				// consumes an article the main one produces or the reverse.
				if (v_actividad.Cod != v_actividadPrincipal.Cod)
				{
					// Descartamos las actividades sin recursos, dependencias ni artículos en común con la actividad principal
					if (!v_actividad.Recursos.Any(r1 => v_actividadPrincipal.Recursos.Any(r2 => r1.RecursoCod == r2.RecursoCod))
						&& !v_actividadPrincipal.Dependencias.Any(d => d.Cod == v_actividad.TareaCod)
						&& !v_actividadPrincipal.Dependientes.Any(d => d.Cod == v_actividad.TareaCod)
						&& !v_actividad.Consumos.Any(c => v_actividadPrincipal.Productos.Any(p => c.ArticuloCod == p.ArticuloCod))
						&& !v_actividad.Productos.Any(p => v_actividadPrincipal.Consumos.Any(c => c.ArticuloCod == p.ArticuloCod)))
					{
						continue;
					}
				}
				if (!v_actividadesDict.ContainsKey(v_actividad.TareaCod))
				{
					v_actividadesDict.Add(v_actividad.TareaCod, []);
				}
				// GetValueOrDefault means a dependency whose task was filtered out or not yet
				// built adds no predecessors instead of failing.
				Modelos.Tarea v_tarea = new(
					v_actividad.Cod,
					v_actividad.TareaCod,
					v_actividad.Plazo,
					[.. v_actividad.Dependencias.SelectMany(p_dependencia => v_actividadesDict.GetValueOrDefault(p_dependencia.Cod, []))],
					[.. v_actividad.Recursos.Select(p_recurso => v_recursosDatos[p_recurso.RecursoCod])],
					[.. v_actividad.Subtareas.Select(p_subtarea => new Modelos.Subtarea(p_subtarea.Tipo, Convert.ToDouble(p_subtarea.Horas)))],
					v_actividad.Bloqueada,
					v_actividad.InicioMin,
					v_actividad.InicioMax,
					v_actividad.FinalMin,
					v_actividad.FinalMax);
				// Loads are sorted by start before conversion. AsignarCargas receives them with
				// the configuration's partition flag, and AplicaCargas runs before the task is
				// added to the map.
				IEnumerable<Lapso> v_cargas = Lapso.ALapsos(v_actividad.Cargas.OrderBy(c => c.Inicio).Select(c => (c.Inicio, c.Final)));
				Algoritmo.AsignarCargas(v_tarea, v_cargas, v_configuracion.Particion);
				v_tarea.AplicaCargas();
				v_actividadesDict[v_actividad.TareaCod].Add(v_tarea);
				if (v_actividad.Cod == v_actividadPrincipal.Cod)
				{
					v_tareaPrincipal = v_tarea;
				}
			}
			// The main activity is never filtered, so this only happens when
			// OrdenarPorPrioridadInversa does not reach it.
			if (v_tareaPrincipal == null)
			{
				throw new Exception("No se ha encontrado la actividad principal");
			}
			// Only warnings whose task is among the kept ones are returned. The save step
			// therefore only deletes warnings of those tasks, and warnings of unrelated tasks stay
			// untouched.
			Aviso[]? v_avisos = await this.avisos.DameAvisosAsync(p_escenario_cod);
			return (
				Tarea: v_tareaPrincipal, 
				Tareas: v_actividadesDict.SelectMany(a => a.Value),
				Avisos: v_avisos.Where(a => a.TareaCod != null && v_actividadesDict.ContainsKey(a.TareaCod)).Select(a => new Modelos.Aviso { Cod = a.Cod, Tipo = a.Tipo, TareaCod = a.TareaCod, ArticuloCod = a.ArticuloCod, RecursoCod = a.RecursoCod }).ToArray(),
				Opciones: new Modelos.Opciones { PermitirDividir = v_configuracion.Particion, ModoCalculo = v_configuracion.Modo }
				);
		});
		// Realizamos la replanificación
		await Algoritmo.ReplanificarAsync([v_tarea], v_opciones);
		// Calculamos los avisos
		Modelos.Aviso[] v_nuevosAvisos =  Algoritmo.CalculaAvisos(v_tareas);
		// Guardamos los cambios
		await GuardarTareasYAvisosAsync(p_escenario_cod, [v_tarea], v_avisos, v_nuevosAvisos);
	}

	/// <summary>
	/// Uses the same read phase for every activity of the scenario, without filtering. All tasks
	/// are replanned and saved, and the scenario's whole warning set is reconciled.
	/// </summary>
	public async Task ReplanificaEscenarioAsync(string p_planificacion_cod, string p_escenario_cod, CancellationToken p_tokenCancelacion)
	{
		// Obtenemos los datos
		var (v_tareas, v_avisos, v_opciones) = await this.unidadDeTrabajo.EjecutaAsync(async () =>
		{
			Planificacion? v_planificacion = await this.planificaciones.DamePlanificacionAsync(p_planificacion_cod);
			if (v_planificacion == null)
			{
				throw new Exception("Planificación no encontrada");
			}
			Configuracion? v_configuracion = await this.configuraciones.DameConfiguracionAsync(v_planificacion.ConfiguracionCod);
			if (v_configuracion == null)
			{
				throw new Exception("Configuración no encontrada");
			}
			Actividad[] v_actividades = await this.actividades.DameActividadesAsync(p_escenario_cod, true, true, true, true, true, true, true, true, true, true);
			Dictionary<string, Actividad> v_actividadesDatos = v_actividades.ToDictionary(a => a.Cod, a => a);
			Recurso[] v_recursos = await this.recursos.DameRecursosAsync(p_planificacion_cod, true);
			Dictionary<string, Modelos.Recurso> v_recursosDatos = v_recursos.ToDictionary(a => a.Cod, a => new Modelos.Recurso(a.Cod, Lapso.ALapsos(a.Capacidades.Select(c => (c.Inicio, c.Final)))));
			Dictionary<string, List<Modelos.Tarea>> v_actividadesDict = [];
			foreach (Actividad v_actividad in OrdenarPorPrioridadInversa(v_actividadesDatos))
			{
				if (!v_actividadesDict.ContainsKey(v_actividad.TareaCod))
				{
					v_actividadesDict.Add(v_actividad.TareaCod, []);
				}
				// Unlike the single-activity path, the dependency lookup uses the indexer. It
				// throws KeyNotFoundException when a dependency's task code has no entry yet, that
				// is, when none of its activities came earlier in the order.
				Modelos.Tarea v_tarea = new(
					v_actividad.Cod,
					v_actividad.TareaCod,
					v_actividad.Plazo,
					[.. v_actividad.Dependencias.SelectMany(p_dependencia => v_actividadesDict[p_dependencia.Cod])],
					[.. v_actividad.Recursos.Select(p_recurso => v_recursosDatos[p_recurso.RecursoCod])],
					[.. v_actividad.Subtareas.Select(p_subtarea => new Modelos.Subtarea(p_subtarea.Tipo, Convert.ToDouble(p_subtarea.Horas)))],
					v_actividad.Bloqueada,
					v_actividad.InicioMin,
					v_actividad.InicioMax,
					v_actividad.FinalMin,
					v_actividad.FinalMax);
				IEnumerable<Lapso> v_cargas = Lapso.ALapsos(v_actividad.Cargas.OrderBy(c => c.Inicio).Select(c => (c.Inicio, c.Final)));
				Algoritmo.AsignarCargas(v_tarea, v_cargas, v_configuracion.Particion);
				v_tarea.AplicaCargas();
				v_actividadesDict[v_actividad.TareaCod].Add(v_tarea);
			}
			// All stored warnings of the scenario are passed on, including those without a task
			// code.
			Aviso[]? v_avisos = await this.avisos.DameAvisosAsync(p_escenario_cod);
			return (
				Tareas: v_actividadesDict.SelectMany(a => a.Value).ToArray(),
				Avisos: v_avisos.Select(a => new Modelos.Aviso { Cod = a.Cod, Tipo = a.Tipo, TareaCod = a.TareaCod, ArticuloCod = a.ArticuloCod, RecursoCod = a.RecursoCod }).ToArray(),
				Opciones: new Modelos.Opciones { PermitirDividir = v_configuracion.Particion, ModoCalculo = v_configuracion.Modo });
		});
		// Realizamos la replanificación
		await Algoritmo.ReplanificarAsync(v_tareas, v_opciones);
		// Calculamos los avisos
		Modelos.Aviso[] v_nuevosAvisos =  Algoritmo.CalculaAvisos(v_tareas);
		// Guardamos los cambios
		await GuardarTareasYAvisosAsync(p_escenario_cod, v_tareas, v_avisos, v_nuevosAvisos);
	}

	/// <summary>
	/// Runs in one unit of work: each task's stored loads are deleted and recreated from
	/// CargasReales, with hours converted to decimal. Warnings are matched on Tipo, TareaCod,
	/// ArticuloCod and RecursoCod, ignoring Cod. For example, old {X on T1, Y on T2} and new {X on
	/// T1, Z on T1} delete Y, create Z and leave X with its original code and date.
	/// </summary>
	private async Task GuardarTareasYAvisosAsync(string p_escenarioCod, Modelos.Tarea[] p_tareas, Modelos.Aviso[] p_avisos, Modelos.Aviso[] p_nuevosAvisos)
	{
		await this.unidadDeTrabajo.EjecutaAsync(async () =>
		{
			// Guardamos las cargas de las tareas replanificadas
			foreach (Modelos.Tarea v_tarea in p_tareas)
			{
				// Deleting first means the activity ends with exactly the new loads rather than
				// old and new together.
				await this.actividades.EliminaCargasAsync(v_tarea.ActividadCod);
				foreach (Lapso v_carga in v_tarea.CargasReales)
				{
					await this.actividades.CreaCargaAsync(v_tarea.ActividadCod, v_carga.FechaInicio, v_carga.FechaFin, Convert.ToDecimal(v_carga.Horas));
				}
				Trace.WriteLine($"Actividad {v_tarea.ActividadCod} ajustada");
			}

			// Eliminamos los avisos antiguos
			DateTime v_fecha = DateTime.Now;
			foreach (Modelos.Aviso v_aviso in p_avisos)
			{
				// Comprobamos si el aviso antiguo ya no existe en los nuevos avisos, si es así, lo eliminamos
				if (!p_nuevosAvisos.Any(a => a.Tipo == v_aviso.Tipo && a.TareaCod == v_aviso.TareaCod && a.ArticuloCod == v_aviso.ArticuloCod && a.RecursoCod == v_aviso.RecursoCod))
				{
					// Cod is taken as present because the old warnings were read from the store.
					await this.avisos.EliminaAvisoAsync(v_aviso.Cod!);
				}
			}

			// Creamos los nuevos avisos
			foreach (Modelos.Aviso v_aviso in p_nuevosAvisos)
			{
				// Comprobamos si el aviso ya existe, si no existe, lo creamos
				if (!p_avisos.Any(a => a.Tipo == v_aviso.Tipo && a.TareaCod == v_aviso.TareaCod && a.ArticuloCod == v_aviso.ArticuloCod && a.RecursoCod == v_aviso.RecursoCod))
				{
					// All warnings created in one save share the timestamp taken once above.
					await this.avisos.CreaAvisoAsync(p_escenarioCod, v_aviso.Tipo, v_aviso.TareaCod, v_aviso.RecursoCod, v_aviso.ArticuloCod, v_fecha, false);
				}
			}
		});
	}
	/// <summary>
	/// Passes straight to the integrator, cancellation token included.
	/// </summary>
	public Task AplicaEscenarioAsync(string p_escenario_cod, CancellationToken p_tokenCancelacion)
	{
		return this.integrador.AplicaEscenarioAsync(p_escenario_cod, p_tokenCancelacion);
	}

	/// <summary>
	/// Passes straight to the integrator, cancellation token included.
	/// </summary>
	public Task RecargaPlanificacionAsync(string p_planificacion_cod, CancellationToken p_tokenCancelacion)
	{
		return this.integrador.RecargaPlanificacionAsync(p_planificacion_cod, p_tokenCancelacion);
	}
}
