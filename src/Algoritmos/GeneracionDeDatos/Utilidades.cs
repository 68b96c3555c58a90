/*
 * Fills an existing planning with random test data: it reads the planning and its configuration's
 * categories and subtask types, then creates task groups, resource groups, articles, resources
 * with weekday calendars, and tasks with dependencies, group memberships, consumptions, products,
 * resource requirements and subtask times. All counts come from `OpcionesGeneracionDeDatos`
 * min/max pairs. Steps run in a fixed order because later ones draw from lists filled earlier:
 * resources pick from the resource groups, and tasks pick from the groups, articles, resources and
 * earlier tasks. Every repository call goes through `IUnidadDeTrabajo.EjecutaAsync`, and progress
 * is written to the console.
 */
using Dalrazo.Bd.Servicios;
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;

namespace Dalrazo.Planner.Api.Algoritmos.GeneracionDeDatos
{
    public class Utilidades
    {
        /// <summary>
        /// Every `Random.Next(min, max + 1)` below makes the configured max inclusive, so for
        /// example `TareasMin` 5 and `TareasMax` 8 give 5 to 8 tasks.
        /// </summary>
        public static async Task GenerarDatosDePlanificacion(OpcionesGeneracionDeDatos p_opciones, IUnidadDeTrabajo p_unidadDeTrabajo, IRepositorioPlanificaciones p_repositorioPlanificaciones, IRepositorioCategorias p_repositorioCategorias, IRepositorioGrupos p_repositorioGrupos, IRepositorioTareas p_repositorioTareas, IRepositorioSubtareas p_repositorioSubtareas, IRepositorioRecursos p_repositorioRecursos, IRepositorioArticulos p_repositorioArticulos)
        {
            // One unseeded generator is shared by every step, so each run produces a different
            // data set.
            Random v_random = new Random();
            int v_nTareas = v_random.Next(p_opciones.TareasMin, p_opciones.TareasMax + 1);
            int v_nRecursos = v_random.Next(p_opciones.RecursosMin, p_opciones.RecursosMax + 1);
            int v_nArticulos = v_random.Next(p_opciones.ArticulosMin, p_opciones.ArticulosMax + 1);

            // The planning's `ConfiguracionCod` scopes the categories and subtasks read next, and
            // its `Inicio`/`Fin` range drives resource calendars and task due dates.
            IRepositorioPlanificaciones.Planificacion v_planificacion = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioPlanificaciones.DamePlanificacionAsync(p_opciones.PlanificacionCod));

            Console.WriteLine("Obteniendo categorias...");
            IRepositorioCategorias.Categoria[] v_categorias = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioCategorias.DameCategoriasAsync(v_planificacion.ConfiguracionCod));

            // Categories split four ways by type (task or resource) and by `Grupal`: non-group
            // categories label individual tasks and resources, and group categories get groups
            // created under them.
            IRepositorioCategorias.Categoria[] v_categoriasDeTareas = v_categorias.Where(c => c.Tipo == TipoCategoria.Tarea && !c.Grupal).ToArray();
            IRepositorioCategorias.Categoria[] v_categoriasDeGruposTareas = v_categorias.Where(c => c.Tipo == TipoCategoria.Tarea && c.Grupal).ToArray();
            IRepositorioCategorias.Categoria[] v_categoriasDeRecursos = v_categorias.Where(c => c.Tipo == TipoCategoria.Recurso && !c.Grupal).ToArray();
            IRepositorioCategorias.Categoria[] v_categoriasDeGruposRecursos = v_categorias.Where(c => c.Tipo == TipoCategoria.Recurso && c.Grupal).ToArray();

            int v_nCategoriasDeTareas = v_categoriasDeTareas.Length;
            int v_nCategoriasDeGruposTareas = v_categoriasDeGruposTareas.Length;
            int v_nCategoriasDeRecursos = v_categoriasDeRecursos.Length;
            int v_nCategoriasDeGruposRecursos = v_categoriasDeGruposRecursos.Length;

            Console.WriteLine($"Categorias de Tareas: {v_nCategoriasDeTareas}");
            Console.WriteLine($"Categorias de Grupos de Tareas: {v_nCategoriasDeGruposTareas}");
            Console.WriteLine($"Categorias de Recursos: {v_nCategoriasDeRecursos}");
            Console.WriteLine($"Categorias de Grupos de Recursos: {v_nCategoriasDeGruposRecursos}");

            Console.WriteLine("Obteniendo subtareas...");
            IRepositorioSubtareas.Subtarea[] v_subtareas = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioSubtareas.DameSubtareasAsync(v_planificacion.ConfiguracionCod));

            // Subtasks are split by kind; each kind later gets its own min/max time range per
            // task.
            IRepositorioSubtareas.Subtarea[] v_subtareasUnicas = v_subtareas.Where(c => c.Tipo == TipoSubtarea.Unico).ToArray();
            IRepositorioSubtareas.Subtarea[] v_subtareasIniciales = v_subtareas.Where(c => c.Tipo == TipoSubtarea.Inicial).ToArray();
            IRepositorioSubtareas.Subtarea[] v_subtareasDiarias = v_subtareas.Where(c => c.Tipo == TipoSubtarea.Diario).ToArray();

            int v_nSubtareasUnicas = v_subtareasUnicas.Length;
            int v_nSubtareasIniciales = v_subtareasIniciales.Length;
            int v_nSubtareasDiarias = v_subtareasDiarias.Length;

            Console.WriteLine($"Subtareas Únicas: {v_nSubtareasUnicas}");
            Console.WriteLine($"Subtareas Iniciales: {v_nSubtareasIniciales}");
            Console.WriteLine($"Subtareas Diarias: {v_nSubtareasDiarias}");

            Console.WriteLine("Creando grupos de tareas...");
            Dictionary<string, List<string>> v_gruposDeTareas = new Dictionary<string, List<string>>();
            // The group count for each successive group category grows geometrically; the base is
            // chosen so the counts stay near the task total. With 100 tasks and 2 group
            // categories, Log base 3 of 100 is about 4.19, which truncates to 4, so the first
            // category gets 4 groups and the second 16. If the truncated value is 0, that category
            // gets no groups and is skipped when tasks are assigned.
            int v_incrementoGruposDeTareas = (int)Math.Log(v_nTareas, v_nCategoriasDeGruposTareas + 1);
            int v_nGruposDeTareas = v_incrementoGruposDeTareas;
            foreach (IRepositorioCategorias.Categoria v_categoria in v_categoriasDeGruposTareas)
            {
                // The key is the category code, so each group category maps to the list of group
                // codes created for it, in creation order.
                v_gruposDeTareas.Add(v_categoria.Cod, new List<string>());

                for (int v_nGrupo = 1; v_nGrupo <= v_nGruposDeTareas; v_nGrupo++)
                {
                    string v_grupo = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioGrupos.CreaGrupoAsync(p_opciones.PlanificacionCod, $"{v_categoria.Nombre} {v_nGrupo}", v_categoria.Nombre ?? "", null, v_categoria.Cod));
                    v_gruposDeTareas[v_categoria.Cod].Add(v_grupo);
                }

                // Multiplying after the inner loop makes category k receive increment^k groups.
                v_nGruposDeTareas *= v_incrementoGruposDeTareas;
            }
            Console.WriteLine($"Grupos de tareas creados: {v_gruposDeTareas.Sum(g => g.Value.Count)}");

            Console.WriteLine("Creando grupos de recursos...");
            Dictionary<string, List<string>> v_gruposDeRecursos = new Dictionary<string, List<string>>();
            // Same geometric scheme as for task groups, using the resource count and the number of
            // resource group categories.
            int v_incrementoGruposDeRecursos = (int)Math.Log(v_nRecursos, v_nCategoriasDeGruposRecursos + 1);
            int v_nGruposDeRecursos = v_incrementoGruposDeRecursos;
            foreach (IRepositorioCategorias.Categoria v_categoria in v_categoriasDeGruposRecursos)
            {
                v_gruposDeRecursos.Add(v_categoria.Cod, new List<string>());

                for (int v_nGrupo = 1; v_nGrupo <= v_nGruposDeRecursos; v_nGrupo++)
                {
                    string v_grupo = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioGrupos.CreaGrupoAsync(p_opciones.PlanificacionCod, $"{v_categoria.Nombre} {v_nGrupo}", v_categoria.Nombre ?? "", null, v_categoria.Cod));
                    v_gruposDeRecursos[v_categoria.Cod].Add(v_grupo);
                }

                v_nGruposDeRecursos *= v_incrementoGruposDeRecursos;
            }
            Console.WriteLine($"Grupos de recursos creados: {v_gruposDeRecursos.Sum(g => g.Value.Count)}");

            Console.WriteLine("Creando artículos...");
            List<string> v_articulos = new List<string>();
            for (int v_nArticulo = 1; v_nArticulo <= v_nArticulos; v_nArticulo++)
            {
                // Articles are generic, numbered from 1, with the fixed unit "UN"; tasks draw from
                // this list for consumptions and products.
                string v_articulo = await p_unidadDeTrabajo.EjecutaAsync(() => p_repositorioArticulos.CreaArticuloAsync(p_opciones.PlanificacionCod, $"Artículo {v_nArticulo}", "Artículo", null, "UN"));
                v_articulos.Add(v_articulo);
            }
            Console.WriteLine($"Articulos creados: {v_nArticulos}");

            Console.WriteLine("Creando recursos...");
            // Holds the resource code paired with its category name; tasks use the name as the
            // label for a resource requirement.
            List<(string, string)> v_recursos = new List<(string, string)>();
            // Numbering is per category and starts at 1, so names read "Category 1", "Category 2"
            // and so on within each category.
            Dictionary<string, int> v_nRecursoPorCategorias = v_categoriasDeRecursos.ToDictionary(c => c.Cod, c => 1);
            for (int v_nRecurso = 1; v_nRecurso <= v_nRecursos; v_nRecurso++)
            {
                // Each resource, with its group memberships and its whole calendar, is written
                // inside its own `EjecutaAsync` call.
                await p_unidadDeTrabajo.EjecutaAsync(async () =>
                {
                    // This needs at least one non-group resource category, because an empty array
                    // makes `Next(0, 0)` return index 0 and the lookup fails.
                    IRepositorioCategorias.Categoria v_categoria = v_categoriasDeRecursos[v_random.Next(0, v_nCategoriasDeRecursos)];
                    // Post-increment: the current number names this resource, and the stored
                    // counter moves on for the next one.
                    int v_nRecursoEnCategoria = v_nRecursoPorCategorias[v_categoria.Cod]++;

                    string v_cod = await p_repositorioRecursos.CreaRecursoAsync(p_opciones.PlanificacionCod, $"{v_categoria.Nombre} {v_nRecursoEnCategoria}", v_categoria.Nombre ?? "", null, v_categoria.Cod);
                    v_recursos.Add((v_cod, v_categoria.Nombre));

                    // The resource joins exactly one random group in every resource group category
                    // that has groups.
                    foreach (KeyValuePair<string, List<string>> v_gruposDeCategoria in v_gruposDeRecursos)
                    {
                        if (v_gruposDeCategoria.Value.Count > 0)
                        {
                            string v_grupo = v_gruposDeCategoria.Value[v_random.Next(0, v_gruposDeCategoria.Value.Count)];
                            await p_repositorioGrupos.MeteRecursoEnGrupoAsync(v_grupo, v_cod);
                        }
                    }

                    // Walks every date from `Inicio` to `Fin` inclusive; weekdays get capacity and
                    // weekends get none.
                    DateOnly v_fecha = v_planificacion.Inicio;
                    while (v_fecha <= v_planificacion.Fin)
                    {
                        switch (v_fecha.DayOfWeek)
                        {
                            case DayOfWeek.Monday: case DayOfWeek.Tuesday: case DayOfWeek.Wednesday: case DayOfWeek.Thursday: case DayOfWeek.Friday:
                                // Capacity is capped at 23 hours, and a drawn 0 leaves that
                                // weekday with no capacity record.
                                int v_capacidad = Math.Min(23, v_random.Next(p_opciones.CapacidadDiariaMin, p_opciones.CapacidadDiariaMax + 1));
                                if (v_capacidad != 0)
                                {
                                    // A break is drawn half the time, and only for shifts of more
                                    // than 2 hours, so there is room for at least one hour on each
                                    // side.
                                    bool v_conDescanso = v_random.Next(2) == 0 && v_capacidad > 2;
                                    // The shift starts at 06:00 unless that would run past 23:00.
                                    // Capacity 8 gives 06:00 to 14:00; capacity 20 gives start
                                    // min(6, 3) = 3, so 03:00 to 23:00.
                                    int v_horaInicio = Math.Max(0, Math.Min(6, 23 - v_capacidad));
                                    int v_horaFin = Math.Min(23, v_horaInicio + v_capacidad);
                                    if (v_conDescanso)
                                    {
                                        // The break starts between start+1 and end-2 (the upper
                                        // bound of `Next` is exclusive), and it ends between
                                        // break+1 and end-1. With a 06:00 to 14:00 shift, a break
                                        // at 10 and a return at 12 gives slots 06:00 to 10:00 (4
                                        // hours) and 12:00 to 14:00 (2 hours). A 3-hour shift
                                        // always becomes 06:00 to 07:00 and 08:00 to 09:00.
                                        int v_horaDescanso = v_random.Next(v_horaInicio + 1, v_horaFin - 1);
                                        int v_horaFinDescanso = v_random.Next(v_horaDescanso + 1, v_horaFin);
                                        // The last argument is the slot length in whole hours,
                                        // matching the two timestamps.
                                        await p_repositorioRecursos.CreaCapacidadDeRecursoAsync(v_cod, v_fecha.ToDateTime(new TimeOnly(v_horaInicio, 0, 0)), v_fecha.ToDateTime(new TimeOnly(v_horaDescanso, 0, 0)), v_horaDescanso - v_horaInicio);
                                        await p_repositorioRecursos.CreaCapacidadDeRecursoAsync(v_cod, v_fecha.ToDateTime(new TimeOnly(v_horaFinDescanso, 0, 0)), v_fecha.ToDateTime(new TimeOnly(v_horaFin, 0, 0)), v_horaFin - v_horaFinDescanso);
                                    }
                                    else
                                    {
                                        await p_repositorioRecursos.CreaCapacidadDeRecursoAsync(v_cod, v_fecha.ToDateTime(new TimeOnly(v_horaInicio, 0, 0)), v_fecha.ToDateTime(new TimeOnly(v_horaFin, 0, 0)), v_horaFin - v_horaInicio);
                                    }
                                }
                                break;
                            case DayOfWeek.Saturday: case DayOfWeek.Sunday:
                                break;
                        }
                        v_fecha = v_fecha.AddDays(1);
                    }
                });
            }
            Console.WriteLine($"Recursos creados: {v_nRecursos}");

            Console.WriteLine("Creando tareas...");
            List<string> v_tareas = new List<string>();
            // Inclusive day count of the planning range: a planning whose `Fin` is 9 days after
            // `Inicio` gives 10.
            int v_dias = (int)(v_planificacion.Fin.ToDateTime(TimeOnly.MinValue) - v_planificacion.Inicio.ToDateTime(TimeOnly.MinValue)).TotalDays + 1;
            // Per-category task numbering, starting at 1, as for resources.
            Dictionary<string, int> v_nTareaPorCategorias = v_categoriasDeTareas.ToDictionary(c => c.Cod, c => 1);
            for (int v_nTarea = 1; v_nTarea <= v_nTareas; v_nTarea++)
            {
                await p_unidadDeTrabajo.EjecutaAsync(async () =>
                {
                    // Needs at least one non-group task category, for the same reason as the
                    // resource category draw.
                    IRepositorioCategorias.Categoria v_categoria = v_categoriasDeTareas[v_random.Next(0, v_nCategoriasDeTareas)];
                    int v_nTareaEnCategoria = v_nTareaPorCategorias[v_categoria.Cod]++;

                    // The date after the category code is now minus up to 30 random days. The next
                    // date is `Inicio` plus 6 to `v_dias`-1 days plus 0 to 23 hours; with 10 days
                    // that is day offsets 6 to 9. `Next` throws if `v_dias` is below 6. The final
                    // flag is true with a 1-in-20 chance.
                    string v_cod = await p_repositorioTareas.CreaTareaAsync(p_opciones.PlanificacionCod, $"{v_categoria.Nombre} {v_nTareaEnCategoria}", v_categoria.Nombre ?? "", null, v_categoria.Cod, DateTime.Now.AddDays(v_random.NextDouble() * -30), v_planificacion.Inicio.ToDateTime(TimeOnly.MinValue).AddDays(v_random.Next(6, v_dias)).AddHours(v_random.Next(0, 24)), v_random.Next(0, 20) == 0);

                    // From the second task on, half the tasks get one predecessor drawn from
                    // earlier tasks. The current task is added to the list only afterwards, so it
                    // can never depend on itself and the dependencies form no cycle.
                    if (v_nTarea > 1 && v_random.Next(0, 2) == 1)
                    {
                        string v_predecesora = v_tareas[v_random.Next(0, v_tareas.Count)];
                        await p_repositorioTareas.CreaDependenciaDeTareaAsync(v_cod, v_predecesora);
                    }
                    v_tareas.Add(v_cod);

                    // Each task joins one random group in every task group category that has
                    // groups.
                    foreach (KeyValuePair<string, List<string>> v_gruposDeCategoria in v_gruposDeTareas)
                        if (v_gruposDeCategoria.Value.Count > 0)
                        {
                            string v_grupo = v_gruposDeCategoria.Value[v_random.Next(0, v_gruposDeCategoria.Value.Count)];
                            await p_repositorioGrupos.MeteTareaEnGrupoAsync(v_grupo, v_cod);
                        }

                    // Draws are repeated `v_nConsumos` times and duplicates are skipped, so a task
                    // can end up with fewer distinct consumed articles than drawn. A nonzero draw
                    // needs at least one article.
                    int v_nConsumos = v_random.Next(p_opciones.ConsumosTareaMin, p_opciones.ConsumosTareaMax + 1);
                    List<string> v_consumos = new List<string>();
                    for (int v_nConsumo = 1; v_nConsumo <= v_nConsumos; v_nConsumo++)
                    {
                        string v_consumo = v_articulos[v_random.Next(0, v_nArticulos)];
                        if (!v_consumos.Contains(v_consumo))
                        {
                            await p_repositorioTareas.CreaConsumoDeTareaAsync(v_cod, v_consumo, v_random.Next(p_opciones.CantidadConsumosTareaMin, p_opciones.CantidadConsumosTareaMax + 1));
                            v_consumos.Add(v_consumo);
                        }
                    }

                    // Products are drawn independently of consumptions, so the same article may be
                    // both consumed and produced by one task.
                    int v_nProductos = v_random.Next(p_opciones.ProductosTareaMin, p_opciones.ProductosTareaMax + 1);
                    List<string> v_productos = new List<string>();
                    for (int v_nProducto = 1; v_nProducto <= v_nProductos; v_nProducto++)
                    {
                        string v_producto = v_articulos[v_random.Next(0, v_nArticulos)];
                        if (!v_productos.Contains(v_producto))
                        {
                            await p_repositorioTareas.CreaProductoDeTareaAsync(v_cod, v_producto, v_random.Next(p_opciones.CantidadProductosTareaMin, p_opciones.CantidadProductosTareaMax + 1));
                            v_productos.Add(v_producto);
                        }
                    }

                    // The requirement number passed on is the loop index. A duplicate draw is
                    // skipped without renumbering, so draws A, A, B give requirements 1 and 3.
                    int v_nRecursosTarea = v_random.Next(p_opciones.RecursosTareaMin, p_opciones.RecursosTareaMax + 1);
                    List<string> v_recursosDeTarea = new List<string>();
                    for (int v_nRecurso = 1; v_nRecurso <= v_nRecursosTarea; v_nRecurso++)
                    {
                        (string v_codRecurso, string v_nombreCategoria) v_recurso = v_recursos[v_random.Next(0, v_recursos.Count)];
                        if (!v_recursosDeTarea.Contains(v_recurso.v_codRecurso))
                        {
                            v_recursosDeTarea.Add(v_recurso.v_codRecurso);
                            await p_repositorioTareas.CreaRecursoDeTareaAsync(v_cod, v_nRecurso, v_recurso.v_nombreCategoria);
                            // Option 1 is always the drawn resource. Options 2 up to
                            // alternatives+1 are further random resources, which may repeat each
                            // other or the first option.
                            await p_repositorioTareas.CreaOpcionDeRecursoDeTareaAsync(v_cod, v_nRecurso, 1, v_recurso.v_codRecurso, 1);
                            int v_alternativas = v_random.Next(p_opciones.RecursosAlternativosTareaMin, p_opciones.RecursosAlternativosTareaMax + 1);
                            for (int v_nOpcion = 2; v_nOpcion <= (v_alternativas + 1); v_nOpcion++)
                            {
                                (string v_codRecurso, string v_nombreCategoria) v_alternativa = v_recursos[v_random.Next(0, v_recursos.Count)];
                                await p_repositorioTareas.CreaOpcionDeRecursoDeTareaAsync(v_cod, v_nRecurso, v_nOpcion, v_alternativa.v_codRecurso, 1);
                            }
                        }
                    }

                    // Each subtask kind gets its own random time per task, and a drawn 0 means no
                    // link is created for that subtask. Links are created in the order unique,
                    // daily, then initial.
                    foreach (IRepositorioSubtareas.Subtarea v_subtareaUnica in v_subtareasUnicas)
                    {
                        int v_tiempoUnico = v_random.Next(p_opciones.TiempoUnicoTareaMin, p_opciones.TiempoUnicoTareaMax + 1);
                        if (v_tiempoUnico != 0)
                            await p_repositorioTareas.CreaSubtareaDeTareaAsync(v_cod, v_subtareaUnica.Cod, v_tiempoUnico);
                    }
                    foreach (IRepositorioSubtareas.Subtarea v_subtareaDiaria in v_subtareasDiarias)
                    {
                        int v_tiempoDiario = v_random.Next(p_opciones.TiempoDiarioTareaMin, p_opciones.TiempoDiarioTareaMax + 1);
                        if (v_tiempoDiario != 0)
                            await p_repositorioTareas.CreaSubtareaDeTareaAsync(v_cod, v_subtareaDiaria.Cod, v_tiempoDiario);
                    }
                    foreach (IRepositorioSubtareas.Subtarea v_subtareaInicial in v_subtareasIniciales)
                    {
                        int v_tiempoInicial = v_random.Next(p_opciones.TiempoInicialTareaMin, p_opciones.TiempoInicialTareaMax + 1);
                        if (v_tiempoInicial != 0)
                            await p_repositorioTareas.CreaSubtareaDeTareaAsync(v_cod, v_subtareaInicial.Cod, v_tiempoInicial);
                    }
                });
            }
            // Reports the drawn task count; every iteration creates exactly one task.
            Console.WriteLine($"Tareas creados: {v_nTareas}");
        }
    }
}
