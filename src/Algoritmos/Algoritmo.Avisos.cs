/*
 * Builds the planning warnings for a set of tasks: a missing end, an end past the deadline, a
 * start before a dependency has ended, and a load that overlaps another load on the same resource
 * capacity. Warnings are collected in a hash set with a custom comparer, so repeated findings of
 * one kind for the same task and resource collapse into a single warning.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Dalrazo.Planner.Api.Algoritmos.Modelos;

namespace Dalrazo.Planner.Api.Algoritmos;

public static partial class Algoritmo
{
    /// <summary>
    /// Two warnings are equal when Tipo, TareaCod, RecursoCod and ArticuloCod all match. The hash
    /// is built from the same four values, so equal warnings always hash alike.
    /// </summary>
    internal class ComparadorDeAvisos : IEqualityComparer<Aviso>
    {
        public bool Equals(Aviso? x, Aviso? y)
        {
            if (x is null && y is null)
                return true;
            if (x is null || y is null)
                return false;
            return x.Tipo == y.Tipo
                && x.TareaCod == y.TareaCod
                && x.RecursoCod == y.RecursoCod
                && x.ArticuloCod == y.ArticuloCod;
        }

        public int GetHashCode(Aviso obj)
            => System.Tuple.Create(obj.Tipo, obj.TareaCod, obj.RecursoCod, obj.ArticuloCod).GetHashCode();
    }
        
    internal static Aviso[] CalculaAvisos(IEnumerable<Tarea> p_tareas)
    {
        var v_avisos = new HashSet<Aviso>(new ComparadorDeAvisos());
        foreach (var v_tarea in p_tareas)
        {
            if (v_tarea.Fin == null)
            {
                v_avisos.Add(new Aviso
                {
                    Tipo = TipoAviso.SinFin,
                    TareaCod = v_tarea.TareaCod
                });
            }
            else if (v_tarea.Plazo.HasValue)
            {
                if (v_tarea.Fin.Value > v_tarea.Plazo.Value)
                {
                    v_avisos.Add(new Aviso
                    {
                        Tipo = TipoAviso.SuperaPlazo,
                        TareaCod = v_tarea.TareaCod
                    });
                }
            }

            // This check runs whenever the task has a start, independently of the end checks
            // above. A dependency with no end also counts as a conflict, because it cannot be
            // shown to finish before this task starts.
            if (v_tarea.Inicio.HasValue && v_tarea.Dependencias.Any(v_dependencia =>
                    v_dependencia.Fin == null || v_dependencia.Fin.Value > v_tarea.Inicio.Value))
            {
                v_avisos.Add(new Aviso
                {
                    Tipo = TipoAviso.ComienzaAntesDeDependencia,
                    TareaCod = v_tarea.TareaCod
                });
            }

            foreach (var v_recursoYcargas in v_tarea.CargasDeRecursos)
            {
                foreach (var v_carga in v_recursoYcargas.Value)
                {
                    foreach (var v_lapso in v_carga.Capacidad.Cargas)
                    {
                        // Each other load recorded on the same capacity is compared with this one.
                        // The load's own lapso is excluded by reference identity, not by value.
                        // Several overlaps on one resource still give one Interferencia warning
                        // for that task and resource.
                        if (!ReferenceEquals(v_lapso, v_carga.Lapso) && v_lapso.TieneInterseccion(v_carga.Lapso))
                        {
                            v_avisos.Add(new Aviso
                            {
                                Tipo = TipoAviso.Interferencia,
                                TareaCod = v_tarea.TareaCod,
                                RecursoCod = v_recursoYcargas.Key.Cod
                            });
                        }
                    }
                }
            }
        }

        return v_avisos.ToArray();
    }
}
