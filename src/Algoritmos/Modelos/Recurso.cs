/*
 * Represents a resource identified by Cod and its ordered time slots. It builds one Capacidad for
 * each given interval and chains them in input order. It also exposes the ends of that chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Planner.Api.Algoritmos.Modelos
{
    internal class Recurso
    {
        private readonly Capacidad[] capacidades;

        public Recurso(string p_cod,
                       IEnumerable<(DateOnly Fecha, TimeOnly Inicio, TimeOnly Fin)>
                       p_capacidades) : this(p_cod, p_capacidades.Select(p_capacidad =>
                       new Lapso(p_capacidad.Fecha, p_capacidad.Inicio, p_capacidad.Fin)))
        {
        }

        public Recurso(string p_cod, IEnumerable<Lapso> p_capacidades)
        {
            Cod = p_cod;
            // Each slot gets this resource as its owner, so the slots can reach it back.
            capacidades = [.. p_capacidades.Select(p_lapso => new Capacidad(this, p_lapso))];

            // With no intervals, PrimeraCapacidad and UltimaCapacidad stay null.
            if (capacidades.Length != 0)
            {
                PrimeraCapacidad = capacidades[0];
                UltimaCapacidad = capacidades[^1];

                for (var i = 1; i < capacidades.Length; i++)
                {
                    // Setting Previa also sets the earlier slot's Siguiente, so for three slots A,
                    // B, C this gives A↔B↔C.
                    capacidades[i].Previa = capacidades[i - 1];
                }
            }
        }

        public string Cod { get; }
        public Capacidad PrimeraCapacidad { get; set; }
        public Capacidad UltimaCapacidad { get; set; }
    }
}
