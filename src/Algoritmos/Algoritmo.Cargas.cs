/*
 * Finds where a task's hours fit in its resources' calendars and turns those slices into
 * per-resource loads. For each resource, CalcularCargas asks for one run of consecutive lapsos,
 * either free time or all capacity, moving forward from a start bound or backward from an end
 * bound. CalcularLapsosConjuntos intersects those runs across resources, and CalcularCargas
 * consumes the result day by day until the hours are covered. When a run falls short, the window
 * moves past it and the gathered hours are kept (division allowed) or discarded. AsignarCargas
 * then maps the chosen lapsos onto each resource's capacities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrazo.Planner.Api.Algoritmos.Modelos;
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Capacidad = Dalrazo.Planner.Api.Algoritmos.Modelos.Capacidad;
using ModoCalculo = Dalrazo.Planner.Api.Abstracciones.Modelos.ModoCalculo;

namespace Dalrazo.Planner.Api.Algoritmos;

public static partial class Algoritmo
{
	/// <summary>
	/// Returns null when the task needs no unique time, when the first usable lapso already breaks
	/// the start limit, or when the window runs out. Otherwise it returns the lapsos in
	/// chronological order. Each lapso contributes its hours minus TiempoInicial, and each day must
	/// also cover TiempoDiario.
	/// </summary>
	internal static IEnumerable<Lapso>? CalcularCargas(Tarea p_tarea,
		DateTime? p_desdeMin, DateTime? p_desdeMax, DateTime? p_hastaMin, DateTime? p_hastaMax,
		bool p_permitirDivision, bool p_libres = true, bool p_reverso = false)
	{
		if (p_tarea.TiempoUnico == 0)
		{
			return null;
		}

		// Missing bounds widen to the full range. A missing latest start falls back to the latest
		// end, and a missing earliest end falls back to the earliest start.
		var v_desdeMin = p_desdeMin ?? DateTime.MinValue;
		var v_hastaMax = p_hastaMax ?? DateTime.MaxValue;
		var v_desdeMax = p_desdeMax ?? v_hastaMax;
		var v_hastaMin = p_hastaMin ?? v_desdeMin;
		double v_restoTiempoUnico = 0;
		var v_salida = new List<Lapso>();
		for (; ; )
		{
			// The window has shrunk to a single instant, so no further run can be found.
			if (v_hastaMax == v_desdeMin)
			{
				break;
			}

			Lapso[][] v_lapsosConjuntosPorRecurso = p_libres
				? DameLapsosLibresConsecutivos(p_tarea.Recursos, v_desdeMin, v_hastaMax, p_reverso)
				: DameLapsosConsecutivos(p_tarea.Recursos, v_desdeMin, v_hastaMax, p_reverso);
			// No resources, or one resource with no lapsos left in the window, means the task
			// cannot be placed.
			if (v_lapsosConjuntosPorRecurso.Length == 0)
			{
				break;
			}

			if (v_lapsosConjuntosPorRecurso.Any(p_lapsos => p_lapsos.Length == 0))
			{
				break;
			}

			var v_lapsosConjuntos = CalcularLapsosConjuntos(v_lapsosConjuntosPorRecurso, p_reverso);
			foreach (var v_dia in v_lapsosConjuntos.GroupBy(p_lapso => p_lapso.Fecha))
			{
				var v_lapsos = new List<Lapso>();
				double v_horasTotalesDelDia = 0;
				foreach (var v_lapso in v_dia)
				{
					// Only the very first lapso considered is tested. If it already starts at or
					// after the latest allowed start (in reverse, ends at or before the earliest
					// allowed end), no later lapso can meet the bound.
					if (v_salida.Count == 0 && v_lapsos.Count == 0 &&
					    (p_reverso ? v_lapso.FechaFin <= v_hastaMin : v_lapso.FechaInicio >= v_desdeMax))
					{
						return null;
					}

					var v_horasLapso = v_lapso.Horas;
					// Each lapso pays TiempoInicial before it contributes anything. A lapso no
					// longer than that adds nothing and is left out of the result.
					if (v_horasLapso <= p_tarea.TiempoInicial)
					{
						continue;
					}

					v_horasTotalesDelDia += v_horasLapso - p_tarea.TiempoInicial;
					v_lapsos.Add(v_lapso);
					// Example going forward with TiempoUnico 10, TiempoDiario 1, TiempoInicial 0
					// and 8 h per day. Day one: 8 < 11, so resto becomes 8 − 1 = 7. Day two: 7 + 8
					// = 15 ≥ 11, so resto becomes 14 and the last lapso's end moves by 10 − 14 =
					// −4 h, keeping 4 of its 8 hours.
					if (v_restoTiempoUnico + v_horasTotalesDelDia >= p_tarea.TiempoUnico + p_tarea.TiempoDiario)
					{
						v_restoTiempoUnico += v_horasTotalesDelDia - p_tarea.TiempoDiario;
						v_salida.AddRange(v_lapsos.SkipLast(1));
						var v_ultimoLapso = v_lapsos.Last();
						// The last lapso is trimmed so that exactly TiempoUnico net hours remain.
						// Going forward its end moves back by the surplus; in reverse its start
						// moves forward by the same amount.
						v_salida.Add(new Lapso(v_ultimoLapso.Fecha,
							p_reverso ? v_ultimoLapso.Inicio
								.AddHours(v_restoTiempoUnico - p_tarea.TiempoUnico) : v_ultimoLapso.Inicio,
							p_reverso ? v_ultimoLapso.Fin : v_ultimoLapso.Fin
								.AddHours(p_tarea.TiempoUnico - v_restoTiempoUnico)));
						// In reverse, lapsos were gathered latest first. Reversing restores
						// chronological order, which CargasDeRecursos relies on through First/Last
						// and CargasDeRecurso relies on through its forward walk over capacities.
						if (p_reverso)
						{
							v_salida.Reverse();
						}

						return v_salida;
					}
				}

				// A day whose net hours do not exceed TiempoDiario is dropped entirely. Otherwise
				// only the hours above TiempoDiario count toward TiempoUnico.
				if (v_horasTotalesDelDia > p_tarea.TiempoDiario)
				{
					v_restoTiempoUnico += v_horasTotalesDelDia - p_tarea.TiempoDiario;
					v_salida.AddRange(v_lapsos);
				}
			}

			// Moves the window past the run just examined so the next pass sees the following run.
			// Going forward it uses the earliest run end across resources; in reverse it uses the
			// latest run start.
			if (p_reverso)
			{
				v_hastaMax = v_lapsosConjuntosPorRecurso.Max(p_lapsos => p_lapsos.Last().FechaInicio);
			}
			else
			{
				v_desdeMin = v_lapsosConjuntosPorRecurso.Min(p_lapsos => p_lapsos.Last().FechaFin);
			}

			if (p_permitirDivision)
			{
				continue;
			}

			// Without division the task must fit inside one run, so everything gathered so far is
			// discarded before trying the next run.
			v_restoTiempoUnico = 0;
			v_salida.Clear();
		}

		return null;
	}

	/// <summary>
	/// Produces one array per resource, in the order of p_recursos, which is the shape
	/// CalcularLapsosConjuntos sweeps.
	/// </summary>
	internal static Lapso[][] DameLapsosLibresConsecutivos(IEnumerable<Recurso> p_recursos, DateTime p_desde,
		DateTime p_hasta, bool p_reverso = false)
	{
		return p_recursos.Select(
				p_recurso => DameLapsosLibresConsecutivos(p_recurso, p_desde, p_hasta, p_reverso).ToArray())
			.ToArray();
	}

	internal static Lapso[][] DameLapsosConsecutivos(IEnumerable<Recurso> p_recursos, DateTime p_desde,
		DateTime p_hasta, bool p_reverso = false)
	{
		return p_recursos
			.Select(p_recurso => DameLapsosConsecutivos(p_recurso, p_desde, p_hasta, p_reverso).ToArray()).ToArray();
	}

	internal static IEnumerable<Lapso> DameLapsosLibresConsecutivos(Recurso p_recurso,
		DateTime p_desde, DateTime p_hasta, bool p_reverso = false)
	{
		return p_reverso
			? DameLapsosLibresConsecutivosHaciaAtras(p_recurso, p_desde, p_hasta)
			: DameLapsosLibresConsecutivosHaciaAdelante(p_recurso, p_desde, p_hasta);
	}

	/// <summary>
	/// Mirrors the forward walk, starting from the last capacity. It yields free lapsos latest
	/// first, clipped to the window, and stops at the first gap, giving the latest unbroken run of
	/// free time.
	/// </summary>
	internal static IEnumerable<Lapso> DameLapsosLibresConsecutivosHaciaAtras(Recurso p_recurso,
		DateTime p_desde, DateTime p_hasta)
	{
		var v_capacidad = p_recurso.UltimaCapacidad;
		var v_llegoAbajo = true;
		while (v_capacidad != null && v_capacidad.Lapso.FechaFin > p_desde)
		{
			if (v_capacidad.Lapso.FechaInicio < p_hasta)
			{
				foreach (var v_lapso in v_capacidad.LapsosLibres.Reverse())
				{
					// Once something has been yielded, a free lapso that does not reach its
					// capacity's end leaves busy time between it and the run, so the run ends
					// here.
					if (!v_llegoAbajo && v_lapso.Fin != v_capacidad.Lapso.Fin)
					{
						yield break;
					}

					if (v_lapso.FechaInicio >= p_hasta || v_lapso.FechaFin <= p_desde)
					{
						continue;
					}

					if (v_lapso.FechaFin > p_hasta || v_lapso.FechaInicio < p_desde)
					{
						var v_inicio = v_lapso.FechaInicio < p_desde
							? TimeOnly.FromDateTime(p_desde)
							: v_lapso.Inicio;
						var v_fin = v_lapso.FechaFin > p_hasta
							? TimeOnly.FromDateTime(p_hasta)
							: v_lapso.Fin;
						yield return new Lapso(v_lapso.Fecha, v_inicio, v_fin);
					}
					else
					{
						yield return v_lapso;
					}

					v_llegoAbajo = false;

					if (v_lapso.Inicio != v_capacidad.Lapso.Inicio)
					{
						yield break;
					}
				}
			}

			v_capacidad = v_capacidad.Previa;
		}
	}

	/// <summary>
	/// Walks the capacity chain from the first capacity and yields the earliest unbroken run of
	/// free time inside the window. The run continues into the next capacity only if the yielded
	/// lapso reaches its capacity's end and the next free lapso starts at its own capacity's start.
	/// </summary>
	internal static IEnumerable<Lapso> DameLapsosLibresConsecutivosHaciaAdelante(Recurso p_recurso,
		DateTime p_desde, DateTime p_hasta)
	{
		var v_capacidad = p_recurso.PrimeraCapacidad;
		var v_llegoArriba = true;
		while (v_capacidad != null && v_capacidad.Lapso.FechaInicio < p_hasta)
		{
			if (v_capacidad.Lapso.FechaFin > p_desde)
			{
				foreach (var v_lapso in v_capacidad.LapsosLibres)
				{
					if (!v_llegoArriba && v_lapso.Inicio != v_capacidad.Lapso.Inicio)
					{
						yield break;
					}

					if (v_lapso.FechaFin <= p_desde || v_lapso.FechaInicio >= p_hasta)
					{
						continue;
					}

					if (v_lapso.FechaInicio < p_desde || v_lapso.FechaFin > p_hasta)
					{
						// A clipped bound keeps the lapso's Fecha and takes only the time of day
						// from the window bound.
						var v_inicio = v_lapso.FechaInicio < p_desde
							? TimeOnly.FromDateTime(p_desde)
							: v_lapso.Inicio;
						var v_fin = v_lapso.FechaFin > p_hasta
							? TimeOnly.FromDateTime(p_hasta)
							: v_lapso.Fin;
						yield return new Lapso(v_lapso.Fecha, v_inicio, v_fin);
					}
					else
					{
						yield return v_lapso;
					}

					v_llegoArriba = false;

					if (v_lapso.Fin != v_capacidad.Lapso.Fin)
					{
						yield break;
					}
				}
			}

			v_capacidad = v_capacidad.Siguiente;
		}
	}

	/// <summary>
	/// Unlike the free variants, this yields every capacity lapso that overlaps the window, clipped
	/// to it, with no check for gaps. In reverse the order is latest first.
	/// </summary>
	internal static IEnumerable<Lapso> DameLapsosConsecutivos(Recurso p_recurso,
		DateTime p_desde, DateTime p_hasta, bool p_reverso = false)
	{
		var v_capacidad = p_reverso ? p_recurso.UltimaCapacidad : p_recurso.PrimeraCapacidad;
		while (v_capacidad != null &&
		       ((!p_reverso && v_capacidad.Lapso.FechaInicio < p_hasta) ||
		        (p_reverso && v_capacidad.Lapso.FechaFin > p_desde)))
		{
			if ((!p_reverso && v_capacidad.Lapso.FechaFin > p_desde) ||
			    (p_reverso && v_capacidad.Lapso.FechaInicio < p_hasta))
			{
				var v_lapso = v_capacidad.Lapso;
				if (v_lapso.FechaInicio < p_desde || v_lapso.FechaFin > p_hasta)
				{
					var v_inicio = v_lapso.FechaInicio < p_desde
						? TimeOnly.FromDateTime(p_desde)
						: v_lapso.Inicio;
					var v_fin = v_lapso.FechaFin > p_hasta
						? TimeOnly.FromDateTime(p_hasta)
						: v_lapso.Fin;
					yield return new Lapso(v_lapso.Fecha, v_inicio, v_fin);
				}
				else
				{
					yield return v_lapso;
				}
			}

			v_capacidad = p_reverso ? v_capacidad.Previa : v_capacidad.Siguiente;
		}
	}

	/// <summary>
	/// Sweeps the per-resource lists together, like a merge, keeping one index per list. Each step
	/// yields the Interseccion of the current lapsos when it is not null, then advances the list
	/// whose current lapso ends first (starts last in reverse). The sweep stops when that list is
	/// used up. Example: with A = [8–12, 13–17] and B = [10–15], A advances first because it ends
	/// at 12. Next, B ends before 17, so B's index reaches 1, its length, and the loop ends.
	/// </summary>
	internal static IEnumerable<Lapso> CalcularLapsosConjuntos(Lapso[][] p_lapsos, bool p_reverso = false)
	{
		switch (p_lapsos.Count())
		{
			case 0:
				yield break;
			case 1:
				foreach (var v_lapso in p_lapsos.First())
				{
					yield return v_lapso;
				}

				break;
			default:
			{
				// A single empty list means there is no common time at all.
				if (p_lapsos.Any(p_lapso => p_lapso.Length == 0))
				{
					yield break;
				}

				var v_indices = p_lapsos.Select(l => 0).ToArray();
				(Lapso lapso, int pos) v_primeroEnTerminar;
				do
				{
					v_primeroEnTerminar = p_reverso
						? v_indices.Select((indice, pos) => (lapso: p_lapsos[pos][indice], pos: pos)).MaxBy(c => c.lapso.FechaInicio)
						: v_indices.Select((indice, pos) => (lapso: p_lapsos[pos][indice], pos: pos)).MinBy(c => c.lapso.FechaFin);

					var v_interseccion = v_indices.Select((c, i) => p_lapsos[i][c]).Interseccion();
					if (v_interseccion != null)
					{
						yield return v_interseccion;
					}

					v_indices[v_primeroEnTerminar.pos]++;
				} while (v_indices[v_primeroEnTerminar.pos] != p_lapsos[v_primeroEnTerminar.pos].Length);

				yield break;
			}
		}
	}

	internal static void AsignarCargas(Tarea p_tarea, IEnumerable<Lapso> p_lapsos, bool p_permitirDividir)
	{
		p_tarea.AsignaCargas(p_lapsos, CargasDeRecursos(p_tarea, p_lapsos, p_permitirDividir));
	}

	/// <summary>
	/// With division allowed, or with no lapsos, each resource is loaded with exactly the chosen
	/// lapsos. Otherwise each resource gets all its capacity lapsos from the first chosen start to
	/// the last chosen end, so the task holds the whole span. This relies on p_cargas being in
	/// chronological order.
	/// </summary>
	internal static IEnumerable<KeyValuePair<Recurso, IEnumerable<Carga>>> CargasDeRecursos(Tarea p_tarea,
		IEnumerable<Lapso> p_cargas, bool p_permitirDividir)
	{
		if (p_permitirDividir || !p_cargas.Any())
		{
			return p_tarea.Recursos.ToDictionary(p_recurso => p_recurso,
				p_recurso => CargasDeRecurso(p_recurso, p_cargas));
		}

		var v_desde = p_cargas.First().FechaInicio;
		var v_hasta = p_cargas.Last().FechaFin;
		return p_tarea.Recursos.ToDictionary(p_recurso => p_recurso,
			p_recurso => CargasDeRecurso(p_recurso, DameLapsosConsecutivos(p_recurso, v_desde, v_hasta)));
	}

	/// <summary>
	/// Walks the capacity chain forward once, pairing each lapso with the first capacity from the
	/// current one whose lapso contains it. The lapsos must therefore be in chronological order,
	/// and each must fall inside some capacity.
	/// </summary>
	internal static IEnumerable<Carga> CargasDeRecurso(Recurso p_recurso, IEnumerable<Lapso> p_lapsos)
	{
		var v_capacidad = p_recurso.PrimeraCapacidad;
		if (v_capacidad == null)
		{
			yield break;
		}

		foreach (var v_lapso in p_lapsos)
		{
			while (!v_capacidad.Lapso.Contiene(v_lapso))
			{
				v_capacidad = v_capacidad.Siguiente;
			}

			yield return new Carga(v_lapso, v_capacidad);
		}
	}
}
