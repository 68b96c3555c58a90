/*
 * Models one time slot of a resource: it records the loads placed in it and keeps a list of the
 * free intervals left over, and links to neighbouring slots in a doubly linked chain. Adding a
 * load narrows the current free list, while removing one rebuilds the free list from the whole
 * slot minus the remaining loads. The Siguiente and Previa setters keep both directions of the
 * chain in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    internal class Capacidad
    {
        private Capacidad siguiente;
        /// <summary>
        /// Also serves as the lock object that makes load changes and the free-list update happen
        /// together.
        /// </summary>
        private readonly List<Lapso> cargas = [];
        private Capacidad previa;
        /// <summary>
        /// Replaced with a new list on each change rather than edited in place.
        /// </summary>
        private List<Lapso> lapsosLibres;

        internal Capacidad(Recurso p_recurso, DateOnly p_fecha, TimeOnly p_inicio, TimeOnly p_fin) :
                    this(p_recurso, new Lapso(p_fecha, p_inicio, p_fin))
        {
        }

        internal Capacidad(Recurso p_recurso, Lapso p_lapso)
        {
            Lapso = p_lapso;
            Recurso = p_recurso;
            // With no loads yet, the whole slot is free.
            lapsosLibres = [Lapso];
        }

        public Recurso Recurso { get; set; }

        public Lapso Lapso { get; }

        public IEnumerable<Lapso> Cargas { get { return cargas; } }

        public IEnumerable<Lapso> LapsosLibres { get { return lapsosLibres; } }

        public void MeteCarga(Lapso p_carga)
        {
            lock (cargas)
            {
                cargas.Add(p_carga);
                // Each free interval is swapped for the pieces DameResta returns for the new load,
                // so only the intervals it touches change.
                lapsosLibres = [.. lapsosLibres.SelectMany(p_lapso => p_lapso.DameResta(p_carga))];
            }
        }

        public void SacaCarga(Lapso p_carga)
        {
            lock (cargas)
            {
                cargas.Remove(p_carga);
                // The free list is rebuilt from the full slot and the remaining loads, because
                // there is no step that adds the removed interval back.
                lapsosLibres = [.. Lapso.DameRestaMultiple(cargas)];
            }
        }

        public Capacidad Siguiente
        {
            get { return siguiente; }
            set
            {
                // Clears the old neighbour's back link so it no longer points at this slot.
                if (siguiente != null)
                {
                    siguiente.previa = null;
                }

                siguiente = value;

                if (siguiente != null)
                {
                    // Sets the reverse link directly on the field, so the two setters do not call
                    // each other.
                    siguiente.previa = this;
                }
            }
        }

        public Capacidad Previa
        {
            get { return previa; }
            set
            {
                if (previa != null)
                {
                    previa.siguiente = null;
                }

                previa = value;

                if (previa != null)
                {
                    // Sets the forward link on the field, mirroring the Siguiente setter.
                    previa.siguiente = this;
                }
            }
        }
    }
}
