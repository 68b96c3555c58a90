/*
 * Adds set operations over collections of Lapso built on the pairwise DameUnion and
 * DameInterseccion.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    public static class LapsoExtensiones
    {
        /// <summary>
        /// Merges intervals: each input absorbs every already-merged interval it joins with,
        /// through a non-null DameUnion, then goes back in as one.
        /// </summary>
        internal static IEnumerable<Lapso> Union(this IEnumerable<Lapso> p_lapsos)
        {
            List<Lapso> unido = [];

            foreach (Lapso v_lapso in p_lapsos)
            {
                Lapso aMeter = v_lapso;
                var buscar = unido
                    .ToArray()
                    .Select(p_lapso => ( p_lapso, union: p_lapso.DameUnion(v_lapso) ))
                    .Where(p_lapso => p_lapso.union != null);
                foreach (var (cual, union) in buscar)
                {
                    unido.Remove(cual);
                    aMeter = aMeter.DameUnion(union);
                }

                unido.Add(aMeter);
            }
            return unido;
        }

        internal static Lapso Interseccion(this IEnumerable<Lapso> p_lapsos)
        {
            // Empty input returns null.
            Lapso nuevo = null;
            foreach (var v_lapso in p_lapsos)
            {
                if (nuevo == null)
                {
                    nuevo = v_lapso;
                }
                else
                {
                    nuevo = nuevo.DameInterseccion(v_lapso);
                    // Stops early, because once the running intersection is empty no later
                    // interval can restore it.
                    if (nuevo == null) { return null; }
                }
            }
            return nuevo;
        }
    }
}
