/*
 * Declares paged listing of a planning's tasks, filtered and sorted with Condicion and Ordenacion
 * from Dalrazo.Filtros. It also declares creating a task, then attaching dependencies,
 * consumptions, products, resource slots with their options, and subtasks, each addressed by the
 * task's code.
 */
using Dalrazo.Filtros;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las tareas de las planificaciones y de lo que las compone.
    /// </summary>
    public interface IRepositorioTareas
    {
        public record Tarea;

        Task<Tarea[]> DameTareasAsync(string p_planificacionCod, Condicion p_condicion, Ordenacion p_ordenacion, int p_pagina, int p_tamano);
        /// <summary>
        /// Returns a string, and the attach methods below each take a p_tareaCod as their first
        /// argument.
        /// </summary>
        Task<string> CreaTareaAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod, DateTime p_fecha, DateTime p_plazo, bool p_bloqueada);
        Task CreaDependenciaDeTareaAsync(string p_tareaCod, string p_dependenciaCod);
        Task CreaConsumoDeTareaAsync(string p_tareaCod, string p_articuloCod, decimal p_cantidad);
        Task CreaProductoDeTareaAsync(string p_tareaCod, string p_articuloCod, decimal p_cantidad);
        Task CreaRecursoDeTareaAsync(string p_tareaCod, int p_numero, string p_nombre);
        /// <summary>
        /// Names the resource slot by the same task code and number pair given to
        /// CreaRecursoDeTareaAsync, and p_opcion tells options within that slot apart.
        /// </summary>
        Task CreaOpcionDeRecursoDeTareaAsync(string p_tareaCod, int p_numero, int p_opcion, string p_recursoCod, decimal p_cantidad);
        Task CreaSubtareaDeTareaAsync(string p_tareaCod, string p_subtareaCod, decimal p_horas);
    }
}
