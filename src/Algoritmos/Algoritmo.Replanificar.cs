/*
 * Replans tasks backward from their limits, then pulls on-time tasks earlier where free capacity
 * allows. In the first phase, each unblocked task is placed concurrently by forcing it to a date
 * taken from its own limits, ignoring whether capacity is free, with a fallback to the first or
 * last capacity. The second phase repeatedly re-places the on-time tasks forward from their
 * dependencies, using free capacity, and keeps a new placement only when it starts earlier. Every
 * placement goes through CalcularCargas, then AsignarCargas, then AplicaCargas.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dalrazo.Planner.Api.Algoritmos.Modelos;

namespace Dalrazo.Planner.Api.Algoritmos;

public static partial class Algoritmo
{
	/// <summary>
	/// Only ModoCalculo.Atras is handled; any other mode throws NotSupportedException.
	/// </summary>
	internal static Task ReplanificarAsync(Tarea[] p_tareas, Opciones p_opciones)
	{
		return p_opciones.ModoCalculo switch
		{
			Dalrazo.Planner.Api.Abstracciones.Modelos.ModoCalculo.Atras => ReplanificarHaciaAtrasAsync(p_tareas, p_opciones),
			_ => throw new System.NotSupportedException()
		};
	}

	/// <summary>
	/// Places the task on all capacity lapsos, not just free ones. In reverse, p_fecha is the
	/// latest end; going forward it is the earliest start. Returns false without assigning anything
	/// when CalcularCargas finds no fit.
	/// </summary>
	internal static bool ForzarAFecha(Tarea p_tarea, DateTime p_fecha,
		Opciones p_opciones, bool p_reverso)
	{
		const bool v_libres = false;
		var v_cargas = CalcularCargas(p_tarea,
			p_reverso ? null : p_fecha, null,
			null, p_reverso ? p_fecha : null,
			p_opciones.PermitirDividir, v_libres, p_reverso);
		if (v_cargas == null)
		{
			return false;
		}

		AsignarCargas(p_tarea, v_cargas, p_opciones.PermitirDividir);
		return true;
	}

	/// <summary>
	/// Ends the task at its deadline, or at the end of its last capacity when there is no deadline.
	/// Returns false when neither date exists.
	/// </summary>
	internal static bool ForzarAPlazo(Tarea p_tarea, Opciones p_opciones)
	{
		if (p_tarea.Plazo == null && p_tarea.FinUltimaCapacidad == null)
		{
			return false;
		}

		return ForzarAFecha(p_tarea, p_tarea.Plazo ?? p_tarea.FinUltimaCapacidad!.Value, p_opciones, true);
	}

	internal static bool ForzarAPrimeraCapacidad(Tarea p_tarea, Opciones p_opciones)
	{
		if (p_tarea.InicioPrimeraCapacidad == null)
		{
			return false;
		}

		return ForzarAFecha(p_tarea, p_tarea.InicioPrimeraCapacidad!.Value, p_opciones, false);
	}

	internal static bool ForzarAUltimaCapacidad(Tarea p_tarea, Opciones p_opciones)
	{
		if (p_tarea.FinUltimaCapacidad == null)
		{
			return false;
		}

		return ForzarAFecha(p_tarea, p_tarea.FinUltimaCapacidad!.Value, p_opciones, true);
	}

	internal static bool AjustarAFechas(Tarea p_tarea, DateTime? p_desdeMin, DateTime? p_desdeMax,
		DateTime? p_hastaMin, DateTime? p_hastaMax, Opciones p_opciones, bool p_reverso)
	{
		var v_cargas = CalcularCargas(p_tarea,
			p_desdeMin, p_desdeMax,
			p_hastaMin, p_hastaMax,
			p_opciones.PermitirDividir, true, p_reverso);
		if (v_cargas is null)
		{
			return false;
		}

		AsignarCargas(p_tarea, v_cargas, p_opciones.PermitirDividir);
		return true;
	}

	internal static bool AjustarHaciaAdelante(Tarea p_tarea, DateTime? p_desdeMin,
		DateTime? p_desdeMax, DateTime? p_hastaMin, DateTime? p_hastaMax, Opciones p_opciones)
	{
		return AjustarAFechas(p_tarea, p_desdeMin, p_desdeMax, p_hastaMin, p_hastaMax, p_opciones, false);
	}

	internal static bool AjustarHaciaAtras(Tarea p_tarea, DateTime? p_desdeMin,
		DateTime? p_desdeMax, DateTime? p_hastaMin, DateTime? p_hastaMax, Opciones p_opciones)
	{
		return AjustarAFechas(p_tarea, p_desdeMin, p_desdeMax, p_hastaMin, p_hastaMax, p_opciones, true);
	}

	internal static async Task ReplanificarHaciaAtrasAsync(Tarea[] p_tareas, Opciones p_opciones)
	{
		var v_tareasNoBloqueadas = p_tareas.Where(v_tarea => !v_tarea.Bloqueada).ToArray();

		await Task.WhenAll(v_tareasNoBloqueadas.Select(v_tarea => Task.Run(() =>
		{
			// Without a deadline, the task ends by FinMax when that is set. Otherwise, if
			// InicioMax is set, the task starts at InicioMax and is forced back to end at FinMin
			// if it then ends before FinMin. Failing both, it ends at the last capacity.
			if (v_tarea.Plazo == null)
			{
				if (v_tarea.FinMax != null)
				{
					if (ForzarAFecha(v_tarea, v_tarea.FinMax.Value, p_opciones, true) ||
					    ForzarAPrimeraCapacidad(v_tarea, p_opciones))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (v_tarea.InicioMax != null)
				{
					if (ForzarAFecha(v_tarea, v_tarea.InicioMax.Value, p_opciones, false) ||
					    ForzarAUltimaCapacidad(v_tarea, p_opciones))
					{
						v_tarea.AplicaCargas();
					}

					if (v_tarea.Fin != null && v_tarea.FinMin != null && v_tarea.Fin.Value < v_tarea.FinMin.Value &&
					    (ForzarAFecha(v_tarea, v_tarea.FinMin.Value, p_opciones, true) ||
					     ForzarAPrimeraCapacidad(v_tarea, p_opciones)))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (ForzarAUltimaCapacidad(v_tarea, p_opciones))
				{
					v_tarea.AplicaCargas();
				}
			}
			else
			{
				// With a deadline, the task ends at FinMax when FinMax is within Plazo. Otherwise,
				// when FinMin is set, it ends at Plazo if FinMin allows that, or else at FinMin.
				// Otherwise, when InicioMax is set, it starts there and is pulled back to Plazo if
				// it overruns. Otherwise, when InicioMin is set, it ends at Plazo and is pushed
				// forward if it starts before InicioMin. Failing all of these, it simply ends at
				// Plazo.
				if (v_tarea.FinMax != null && v_tarea.FinMax.Value <= v_tarea.Plazo.Value)
				{
					if (ForzarAFecha(v_tarea, v_tarea.FinMax.Value, p_opciones, true) ||
					    ForzarAPrimeraCapacidad(v_tarea, p_opciones))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (v_tarea.FinMin != null)
				{
					if (v_tarea.FinMin.Value <= v_tarea.Plazo.Value)
					{
						if (ForzarAFecha(v_tarea, v_tarea.Plazo.Value, p_opciones, true) ||
						    ForzarAPrimeraCapacidad(v_tarea, p_opciones))
						{
							v_tarea.AplicaCargas();
						}
					}
					else if (ForzarAFecha(v_tarea, v_tarea.FinMin.Value, p_opciones, true) ||
					         ForzarAPrimeraCapacidad(v_tarea, p_opciones))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (v_tarea.InicioMax != null)
				{
					if (ForzarAFecha(v_tarea, v_tarea.InicioMax.Value, p_opciones, false) ||
					    ForzarAUltimaCapacidad(v_tarea, p_opciones))
					{
						v_tarea.AplicaCargas();
					}

					if (v_tarea.Fin != null && v_tarea.Fin.Value > v_tarea.Plazo.Value && (
						    ForzarAFecha(v_tarea, v_tarea.Plazo.Value, p_opciones, true) ||
						    ForzarAPrimeraCapacidad(v_tarea, p_opciones)))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (v_tarea.InicioMin != null)
				{
					if ((ForzarAFecha(v_tarea, v_tarea.Plazo.Value, p_opciones, true) ||
					     ForzarAPrimeraCapacidad(v_tarea, p_opciones)))
					{
						v_tarea.AplicaCargas();
					}

					if (v_tarea.Inicio != null && v_tarea.Inicio.Value < v_tarea.InicioMin.Value && (
						    ForzarAFecha(v_tarea, v_tarea.InicioMin.Value, p_opciones, false) ||
						    ForzarAUltimaCapacidad(v_tarea, p_opciones)))
					{
						v_tarea.AplicaCargas();
					}
				}
				else if (ForzarAFecha(v_tarea, v_tarea.Plazo.Value, p_opciones, true) ||
				         ForzarAPrimeraCapacidad(v_tarea, p_opciones))
				{
					v_tarea.AplicaCargas();
				}
			}
		})));

		// Only tasks that have no fixed limits and currently finish by their deadline take part in
		// the forward pass.
		var v_tareasEnPlazo = v_tareasNoBloqueadas.Where(p_tarea =>
				!p_tarea.LimiteFinalFijo && !p_tarea.LimiteInicialFijo
				                         && p_tarea.Fin != null && p_tarea.Plazo != null
				                         && p_tarea.Fin.Value <= p_tarea.Plazo.Value)
			.ToArray();

		Tarea? v_ultimaMovida = null;

		// If no task moves during the first pass, v_ultimaMovida stays null and the loop runs only
		// once.
		do
		{
			foreach (var v_actual in v_tareasEnPlazo)
			{
				// Reaching the last moved task again means a whole cycle passed with no task
				// moving earlier, so the pass stops.
				if (v_ultimaMovida == v_actual)
				{
					return;
				}

				// The earliest start is the latest dependency end, raised to InicioMin when that
				// is later. With no dependency end, Max returns null and the window has no lower
				// bound; InicioMin then does not apply.
				var v_desde = v_actual.Dependencias.Max(dep => dep.Fin);
				if (v_desde != null && v_actual.InicioMin != null && v_desde.Value < v_actual.InicioMin.Value)
				{
					v_desde = v_actual.InicioMin;
				}

				// The current loads and start are saved before the loads are removed, so they can
				// be restored if the new placement is not earlier.
				var v_asignacion = v_actual.CargasReales.ToList();
				var v_inicioAnterior = v_actual.Inicio;
				v_actual.DesaplicaCargas();
				// The move is kept only if a placement on free capacity exists and starts strictly
				// earlier. A null start on either side makes the comparison false, and the old
				// loads are restored.
				if (AjustarHaciaAdelante(v_actual, v_desde, v_actual.InicioMax, v_actual.FinMin,
					    v_actual.FinMax, p_opciones) &&
				    v_actual.Inicio < v_inicioAnterior)
				{
					v_ultimaMovida = v_actual;
				}
				else
				{
					AsignarCargas(v_actual, v_asignacion, p_opciones.PermitirDividir);
				}

				// Called on both paths, so the task's loads are back in place before the next task
				// is examined.
				v_actual.AplicaCargas();
			}
		} while (v_ultimaMovida != null);
	}
}
