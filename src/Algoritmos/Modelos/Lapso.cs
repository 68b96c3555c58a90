using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    /// <summary>
    /// Periodo de tiempo dentro de un mismo día.
    /// </summary>
    internal class Lapso
    {
        public Lapso(DateOnly p_fecha, TimeOnly p_inicio, TimeOnly p_fin)
        {
            Fecha = p_fecha;
            Inicio = p_inicio;
            Fin = p_fin;
        }

        public DateOnly Fecha { get; }
        public TimeOnly Inicio { get; }
        public TimeOnly Fin { get; }

        public DateTime FechaInicio => Fecha.ToDateTime(Inicio);
        public DateTime FechaFin => Fecha.ToDateTime(Fin);

        /// <summary>
        /// A piece ending at TimeOnly.MaxValue falls one tick short of midnight, so 22:00 to the
        /// end of the day gives just under 2 hours.
        /// </summary>
        public double Horas => (FechaFin - FechaInicio).TotalHours;

        /// <summary>
        /// Si los dos periodos comparten más que un instante.
        /// </summary>
        public bool TieneInterseccion(Lapso p_lapso)
            => Fecha == p_lapso.Fecha && Inicio < p_lapso.Fin && p_lapso.Inicio < Fin;

        /// <summary>
        /// Both ends are inclusive, so a period contains itself. Periods on different dates never
        /// contain each other.
        /// </summary>
        public bool Contiene(Lapso p_lapso)
            => Fecha == p_lapso.Fecha && Inicio <= p_lapso.Inicio && p_lapso.Fin <= Fin;

        /// <summary>
        /// Parte común de los dos periodos, o null si no la hay.
        /// </summary>
        public Lapso? DameInterseccion(Lapso p_lapso)
            => TieneInterseccion(p_lapso)
                ? new Lapso(Fecha, Inicio > p_lapso.Inicio ? Inicio : p_lapso.Inicio, Fin < p_lapso.Fin ? Fin : p_lapso.Fin)
                : null;

        /// <summary>
        /// Periodo que une los dos, si se solapan o se tocan dentro del mismo día; si no, null.
        /// </summary>
        public Lapso? DameUnion(Lapso p_lapso)
            => Fecha == p_lapso.Fecha && Inicio <= p_lapso.Fin && p_lapso.Inicio <= Fin
                ? new Lapso(Fecha, Inicio < p_lapso.Inicio ? Inicio : p_lapso.Inicio, Fin > p_lapso.Fin ? Fin : p_lapso.Fin)
                : null;

        /// <summary>
        /// Este periodo menos el dado: las partes anterior y posterior a él, en orden.
        /// </summary>
        public IEnumerable<Lapso> DameResta(Lapso p_lapso)
        {
            // With no overlap, or only a shared instant, this same instance is returned unchanged.
            if (!TieneInterseccion(p_lapso))
            {
                return [this];
            }

            // Stays empty when the given period covers this one entirely.
            List<Lapso> v_resta = [];
            // Edges that coincide give no zero-length piece. Example: 08:00–16:00 minus
            // 10:00–11:00 gives 08:00–10:00 and 11:00–16:00.
            if (Inicio < p_lapso.Inicio)
            {
                v_resta.Add(new Lapso(Fecha, Inicio, p_lapso.Inicio));
            }
            if (p_lapso.Fin < Fin)
            {
                v_resta.Add(new Lapso(Fecha, p_lapso.Fin, Fin));
            }
            return v_resta;
        }

        /// <summary>
        /// Este periodo menos todos los dados, en orden.
        /// </summary>
        public IEnumerable<Lapso> DameRestaMultiple(IEnumerable<Lapso> p_lapsos)
        {
            IEnumerable<Lapso> v_resta = [this];
            foreach (Lapso v_lapso in p_lapsos)
            {
                // The result is materialised each round, so the next round subtracts from fixed
                // pieces and does not run the earlier subtractions again. Example: 08:00–16:00
                // minus 10:00–11:00 and 13:00–14:00 gives 08:00–10:00, 11:00–13:00 and
                // 14:00–16:00.
                v_resta = v_resta.SelectMany(p_resto => p_resto.DameResta(v_lapso)).ToArray();
            }
            return v_resta.OrderBy(p_resto => p_resto.Inicio);
        }

        /// <summary>
        /// Un periodo por cada día que cubre cada rango, en el orden dado; el trozo que sigue tras la medianoche acaba en TimeOnly.MaxValue.
        /// </summary>
        public static IEnumerable<Lapso> ALapsos(IEnumerable<(DateTime Inicio, DateTime Fin)> p_rangos)
        {
            // The result is lazy, so each enumeration walks the ranges again.
            foreach (var (v_inicio, v_fin) in p_rangos)
            {
                // Each step jumps to the next midnight. Example: Monday 22:00 to Wednesday 02:00
                // gives Monday 22:00–MaxValue, Tuesday 00:00–MaxValue and Wednesday 00:00–02:00. A
                // range whose end is not after its start yields nothing.
                for (DateTime v_desde = v_inicio; v_desde < v_fin; v_desde = v_desde.Date.AddDays(1))
                {
                    DateTime v_finDelDia = v_desde.Date.AddDays(1);
                    // A range that ends exactly at midnight is not cut there. Its last piece ends
                    // at MaxValue, and then the loop stops.
                    yield return new Lapso(DateOnly.FromDateTime(v_desde), TimeOnly.FromDateTime(v_desde),
                        v_fin < v_finDelDia ? TimeOnly.FromDateTime(v_fin) : TimeOnly.MaxValue);
                }
            }
        }
    }
}
