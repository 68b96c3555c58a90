// Stand-in del servidor Planner API y de su capa de datos: repositorios y unidad de trabajo en memoria sobre el Almacen.
using Dalrazo.Bd.Servicios;
using Dalrazo.Filtros;
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;
using Actividad = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioActividades.Actividad;

namespace Dalrazo.Planner.Api.Repositorios
{
    /// <summary>
    /// Unidad de trabajo en memoria: ejecuta el trabajo que recibe.
    /// </summary>
    public class UnidadDeTrabajo : IUnidadDeTrabajo
    {
        public Task<T> EjecutaAsync<T>(Func<Task<T>> p_trabajo) => p_trabajo();
        public Task EjecutaAsync(Func<Task> p_trabajo) => p_trabajo();
    }

    public class ProveedorDeUnidadesDeTrabajo : IProveedorDeUnidadesDeTrabajo
    {
        private readonly Dictionary<string, IUnidadDeTrabajo> unidades = new() { ["Datos"] = new UnidadDeTrabajo() };

        public IUnidadDeTrabajo DameUnidadDeTrabajo(string p_nombre) => unidades[p_nombre];
    }

    public class RepositorioPlanificaciones(Almacen p_almacen) : IRepositorioPlanificaciones
    {
        public Task<IRepositorioPlanificaciones.Planificacion?> DamePlanificacionAsync(string p_planificacionCod)
            => Task.FromResult(p_almacen.Planificaciones.GetValueOrDefault(p_planificacionCod));
    }

    public class RepositorioConfiguraciones(Almacen p_almacen) : IRepositorioConfiguraciones
    {
        public Task<IRepositorioConfiguraciones.Configuracion?> DameConfiguracionAsync(string p_configuracionCod)
            => Task.FromResult(p_almacen.Configuraciones.GetValueOrDefault(p_configuracionCod));
    }

    public class RepositorioCategorias(Almacen p_almacen) : IRepositorioCategorias
    {
        public Task<IRepositorioCategorias.Categoria[]> DameCategoriasAsync(string p_configuracionCod)
            => Task.FromResult(p_almacen.Categorias.GetValueOrDefault(p_configuracionCod, []));
    }

    public class RepositorioSubtareas(Almacen p_almacen) : IRepositorioSubtareas
    {
        public Task<IRepositorioSubtareas.Subtarea[]> DameSubtareasAsync(string p_configuracionCod)
            => Task.FromResult(p_almacen.Subtareas.GetValueOrDefault(p_configuracionCod, []));
    }

    public class RepositorioActividades(Almacen p_almacen) : IRepositorioActividades
    {
        public Task<Actividad[]> DameActividadesAsync(string p_escenarioCod, bool p_conDependencias, bool p_conDependientes, bool p_conRecursos, bool p_conOpciones, bool p_conSubtareas, bool p_conConsumos, bool p_conProductos, bool p_conCargas, bool p_conGrupos, bool p_conAvisos)
            => Task.FromResult(p_almacen.Actividades.GetValueOrDefault(p_escenarioCod, []).Select(p_actividad => p_actividad with
            {
                Dependencias = p_conDependencias ? p_actividad.Dependencias : [],
                Dependientes = p_conDependientes ? p_actividad.Dependientes : [],
                Recursos = p_conRecursos ? p_actividad.Recursos : [],
                Subtareas = p_conSubtareas ? p_actividad.Subtareas : [],
                Consumos = p_conConsumos ? p_actividad.Consumos : [],
                Productos = p_conProductos ? p_actividad.Productos : [],
                Cargas = p_conCargas ? p_actividad.Cargas : []
            }).ToArray());

        public Task EliminaCargasAsync(string p_actividadCod)
            => CambiaActividad(p_actividadCod, p_actividad => p_actividad with { Cargas = [] });

        public Task CreaCargaAsync(string p_actividadCod, DateTime p_inicio, DateTime p_final, decimal p_horas)
            => CambiaActividad(p_actividadCod, p_actividad => p_actividad with { Cargas = [.. p_actividad.Cargas, new(p_inicio, p_final, p_horas)] });

        private Task CambiaActividad(string p_actividadCod, Func<Actividad, Actividad> p_cambio)
        {
            List<Actividad> v_actividades = p_almacen.Actividades.Values.First(p_lista => p_lista.Any(p_actividad => p_actividad.Cod == p_actividadCod));
            int v_indice = v_actividades.FindIndex(p_actividad => p_actividad.Cod == p_actividadCod);
            v_actividades[v_indice] = p_cambio(v_actividades[v_indice]);
            return Task.CompletedTask;
        }
    }

    public class RepositorioRecursos(Almacen p_almacen) : IRepositorioRecursos
    {
        public Task<IRepositorioRecursos.Recurso[]> DameRecursosAsync(string p_planificacionCod, bool p_conCapacidades)
            => Task.FromResult(p_almacen.Recursos.Where(p_recurso => p_recurso.PlanificacionCod == p_planificacionCod)
                .Select(p_recurso => new IRepositorioRecursos.Recurso(p_recurso.Cod, p_conCapacidades
                    ? [.. p_recurso.Capacidades.OrderBy(p_capacidad => p_capacidad.Inicio).Select(p_capacidad => new IRepositorioRecursos.Capacidad(p_capacidad.Inicio, p_capacidad.Final))]
                    : []))
                .ToArray());

        public Task<string> CreaRecursoAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod)
        {
            string v_cod = Guid.NewGuid().ToString();
            p_almacen.Recursos.Add(new(p_planificacionCod, v_cod, p_nombre, p_descripcion, p_referencia, p_categoriaCod));
            return Task.FromResult(v_cod);
        }

        public Task CreaCapacidadDeRecursoAsync(string p_recursoCod, DateTime p_inicio, DateTime p_final, decimal p_horas)
        {
            p_almacen.Recursos.First(p_recurso => p_recurso.Cod == p_recursoCod).Capacidades.Add(new(p_inicio, p_final, p_horas));
            return Task.CompletedTask;
        }
    }

    public class RepositorioTareas(Almacen p_almacen) : IRepositorioTareas
    {
        public Task<IRepositorioTareas.Tarea[]> DameTareasAsync(string p_planificacionCod, Condicion p_condicion, Ordenacion p_ordenacion, int p_pagina, int p_tamano)
            => Task.FromResult(p_almacen.Tareas.Where(p_tarea => p_tarea.PlanificacionCod == p_planificacionCod)
                .Skip((p_pagina - 1) * p_tamano).Take(p_tamano).Select(p_tarea => new IRepositorioTareas.Tarea()).ToArray());

        public Task<string> CreaTareaAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod, DateTime p_fecha, DateTime p_plazo, bool p_bloqueada)
        {
            string v_cod = Guid.NewGuid().ToString();
            p_almacen.Tareas.Add(new(p_planificacionCod, v_cod, p_nombre, p_descripcion, p_referencia, p_categoriaCod, p_fecha, p_plazo, p_bloqueada));
            return Task.FromResult(v_cod);
        }

        public Task CreaDependenciaDeTareaAsync(string p_tareaCod, string p_dependenciaCod)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Dependencias.Add(p_dependenciaCod));

        public Task CreaConsumoDeTareaAsync(string p_tareaCod, string p_articuloCod, decimal p_cantidad)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Consumos.Add(new(p_articuloCod, p_cantidad)));

        public Task CreaProductoDeTareaAsync(string p_tareaCod, string p_articuloCod, decimal p_cantidad)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Productos.Add(new(p_articuloCod, p_cantidad)));

        public Task CreaRecursoDeTareaAsync(string p_tareaCod, int p_numero, string p_nombre)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Recursos.Add(p_numero, p_nombre));

        public Task CreaOpcionDeRecursoDeTareaAsync(string p_tareaCod, int p_numero, int p_opcion, string p_recursoCod, decimal p_cantidad)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Opciones.Add(new(p_numero, p_opcion, p_recursoCod, p_cantidad)));

        public Task CreaSubtareaDeTareaAsync(string p_tareaCod, string p_subtareaCod, decimal p_horas)
            => Cambia(p_tareaCod, p_tarea => p_tarea.Subtareas.Add(new(p_subtareaCod, p_horas)));

        private Task Cambia(string p_tareaCod, Action<Almacen.Tarea> p_cambio)
        {
            p_cambio(p_almacen.Tareas.First(p_tarea => p_tarea.Cod == p_tareaCod));
            return Task.CompletedTask;
        }
    }

    public class RepositorioAvisos(Almacen p_almacen) : IRepositorioAvisos
    {
        public Task<IRepositorioAvisos.Aviso[]> DameAvisosAsync(string p_escenarioCod)
            => Task.FromResult(p_almacen.Avisos.GetValueOrDefault(p_escenarioCod, [])
                .Select(p_aviso => new IRepositorioAvisos.Aviso(p_aviso.Cod, p_aviso.Tipo, p_aviso.TareaCod, p_aviso.RecursoCod, p_aviso.ArticuloCod)).ToArray());

        public Task EliminaAvisoAsync(string p_avisoCod)
        {
            foreach (List<Almacen.Aviso> v_avisos in p_almacen.Avisos.Values)
            {
                v_avisos.RemoveAll(p_aviso => p_aviso.Cod == p_avisoCod);
            }
            return Task.CompletedTask;
        }

        public Task CreaAvisoAsync(string p_escenarioCod, TipoAviso p_tipo, string? p_tareaCod, string? p_recursoCod, string? p_articuloCod, DateTime p_fecha, bool p_revisado)
        {
            if (!p_almacen.Avisos.TryGetValue(p_escenarioCod, out List<Almacen.Aviso>? v_avisos))
            {
                p_almacen.Avisos[p_escenarioCod] = v_avisos = [];
            }
            v_avisos.Add(new(Guid.NewGuid().ToString(), p_tipo, p_tareaCod, p_recursoCod, p_articuloCod, p_fecha, p_revisado));
            return Task.CompletedTask;
        }
    }

    public class RepositorioGrupos(Almacen p_almacen) : IRepositorioGrupos
    {
        public Task<string> CreaGrupoAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_categoriaCod)
        {
            string v_cod = Guid.NewGuid().ToString();
            p_almacen.Grupos.Add(new(p_planificacionCod, v_cod, p_nombre, p_descripcion, p_referencia, p_categoriaCod));
            return Task.FromResult(v_cod);
        }

        public Task MeteRecursoEnGrupoAsync(string p_grupoCod, string p_recursoCod)
        {
            p_almacen.Grupos.First(p_grupo => p_grupo.Cod == p_grupoCod).Recursos.Add(p_recursoCod);
            return Task.CompletedTask;
        }

        public Task MeteTareaEnGrupoAsync(string p_grupoCod, string p_tareaCod)
        {
            p_almacen.Grupos.First(p_grupo => p_grupo.Cod == p_grupoCod).Tareas.Add(p_tareaCod);
            return Task.CompletedTask;
        }
    }

    public class RepositorioArticulos(Almacen p_almacen) : IRepositorioArticulos
    {
        public Task<string> CreaArticuloAsync(string p_planificacionCod, string p_nombre, string p_descripcion, string? p_referencia, string p_unidad)
        {
            string v_cod = Guid.NewGuid().ToString();
            p_almacen.Articulos.Add(new(p_planificacionCod, v_cod, p_nombre, p_descripcion, p_referencia, p_unidad));
            return Task.FromResult(v_cod);
        }
    }
}
