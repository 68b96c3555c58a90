/*
 * Runs the planner's jobs through `IPlanificador` against an in-memory `Almacen` and then checks
 * what the jobs wrote back into that same object. The helpers build one planning "P" tied to
 * configuration "C", resources whose capacities are hourly slots counted from a fixed Monday, and
 * activities with a single resource and a single subtask. Each test fills the `Almacen` first and
 * only then calls `EjecutaAsync`, because the host is created from the `Almacen` it is given.
 */
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Actividad = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioActividades.Actividad;
using Carga = Dalrazo.Planner.Api.Repositorios.Abstracciones.IRepositorioActividades.Carga;

namespace Dalrazo.Planner.Api.Algoritmos.Tests;

/// <summary>
/// Los trabajos del módulo, con los servicios construidos como los construye el anfitrión bajo stubs/.
/// </summary>
public class TrabajosTests
{
    /// <summary>
    /// Anchor day for every date in these tests; offsets 0 to 4 are the Monday-to-Friday days that
    /// the capacity and load assertions use.
    /// </summary>
    private static readonly DateOnly lunes = new(2026, 12, 14);

    /// <summary>
    /// Turns a day offset and a whole hour into a timestamp, so `Dia(1, 8)` is the day after
    /// `lunes` at 08:00; hours outside 0 to 23 make `TimeOnly` throw.
    /// </summary>
    private static DateTime Dia(int p_dia, int p_hora) => lunes.AddDays(p_dia).ToDateTime(new TimeOnly(p_hora, 0));

    /// <summary>
    /// The planning range runs from `lunes` to `lunes` plus 11, which is twelve days and matches
    /// the `Dia(12, 0)` upper bound checked after a reload; the mode defaults to `Atras`, and
    /// passing `Adelante` is what triggers `NotSupportedException`.
    /// </summary>
    private static Almacen DameAlmacen(ModoCalculo p_modo = ModoCalculo.Atras)
    {
        Almacen v_almacen = new();
        v_almacen.Planificaciones["P"] = new("C", lunes, lunes.AddDays(11));
        v_almacen.Configuraciones["C"] = new(true, p_modo);
        return v_almacen;
    }

    /// <summary>Recurso con capacidad en los días de la semana dados, en los tramos de horas dados.</summary>
    private static Almacen.Recurso DameRecurso(string p_cod, int[] p_dias, params (int Inicio, int Fin)[] p_tramos)
        => new("P", p_cod, p_cod, null, null, null)
        {
            Capacidades = [.. p_dias.SelectMany(p_dia => p_tramos.Select(p_tramo => new Almacen.Capacidad(Dia(p_dia, p_tramo.Inicio), Dia(p_dia, p_tramo.Fin), p_tramo.Fin - p_tramo.Inicio)))]
        };

    /// <summary>
    /// The task code is "T" plus the activity code, which is how warnings such as "TA" or "TC"
    /// refer back to activities A and C.
    /// </summary>
    private static Actividad DameActividad(string p_cod, string? p_previa, string? p_siguiente, string p_recurso, decimal p_horas, DateTime? p_plazo)
        => new()
        {
            Cod = p_cod, TareaCod = "T" + p_cod, PreviaCod = p_previa, SiguienteCod = p_siguiente, Plazo = p_plazo,
            Recursos = [new(p_recurso)], Subtareas = [new(TipoSubtarea.Unico, p_horas)]
        };

    /// <summary>
    /// The host and the scope stay alive until the job's task completes and are disposed
    /// afterwards, so the planner is resolved inside one scope per call.
    /// </summary>
    private static async Task EjecutaAsync(Almacen p_almacen, Func<IPlanificador, Task> p_trabajo)
    {
        using IHost v_host = Servidor.CreaHost(p_almacen);
        using IServiceScope v_ambito = v_host.Services.CreateScope();
        await p_trabajo(v_ambito.ServiceProvider.GetRequiredService<IPlanificador>());
    }

    /// <summary>
    /// Reads only scenario "E" and keeps (`Inicio`, `Final`) pairs, dropping the hours; `Single`
    /// throws if the code is missing or repeated.
    /// </summary>
    private static (DateTime, DateTime)[] Cargas(Almacen p_almacen, string p_actividad)
        => [.. p_almacen.Actividades["E"].Single(p_a => p_a.Cod == p_actividad).Cargas.Select(p_carga => (p_carga.Inicio, p_carga.Final))];

    [Fact]
    public async Task ReplanificaEscenario_GuardaCargasDentroDeLasCapacidadesYSusAvisos()
    {
        Almacen v_almacen = DameAlmacen();
        v_almacen.Recursos.Add(DameRecurso("R", [0, 1], (8, 12)));
        // With no days given, S has no capacity at all, so D cannot be loaded.
        v_almacen.Recursos.Add(DameRecurso("S", []));
        v_almacen.Recursos.Add(DameRecurso("U", [0, 1], (8, 12)));
        v_almacen.Recursos.Add(DameRecurso("W", [0, 1], (8, 12)));
        // A's previous activity is B, B's is C and C's is D, all on R except D. C needs 6 h by day
        // 0 at 10:00: day 0 from 8 to 12 gives 4 h and day 1 from 8 to 10 gives 2 h, so it
        // overruns its deadline.
        v_almacen.Actividades["E"] =
        [
            DameActividad("A", "B", null, "R", 4, Dia(0, 12)),
            DameActividad("B", "C", "A", "R", 4, Dia(0, 12)),
            DameActividad("C", "D", "B", "R", 6, Dia(0, 10)),
            DameActividad("D", null, "C", "S", 2, null),
            DameActividad("F", null, null, "U", 6, Dia(1, 12)) with { InicioMax = Dia(0, 10) },
            DameActividad("G", null, null, "W", 2, null) with { FinalMax = Dia(0, 12) }
        ];
        // Existing warnings: afterwards V1 is not in the expected set, while V2 must still be
        // present under its own code.
        v_almacen.Avisos["E"] =
        [
            new("V1", TipoAviso.SuperaPlazo, "TA", null, null, DateTime.Now, false),
            new("V2", TipoAviso.SinFin, "TD", null, null, DateTime.Now, false)
        ];

        await EjecutaAsync(v_almacen, p_planificador => p_planificador.ReplanificaEscenarioAsync("P", "E", CancellationToken.None));

        // A fills day 0 from 8 to 12, the same slot C also takes, which matches the interference
        // warnings for TA, TB and TC on R.
        Assert.Equal([(Dia(0, 8), Dia(0, 12))], Cargas(v_almacen, "A"));
        Assert.Equal([(Dia(0, 8), Dia(0, 12)), (Dia(1, 8), Dia(1, 10))], Cargas(v_almacen, "C"));
        // The loads of F and G are checked against R's capacities, which works because U and W
        // were given the same slots as R.
        Assert.All(v_almacen.Actividades["E"].SelectMany(p_actividad => p_actividad.Cargas), p_carga =>
            Assert.Contains(v_almacen.Recursos[0].Capacidades, p_capacidad => p_capacidad.Inicio <= p_carga.Inicio && p_carga.Final <= p_capacidad.Final));
        Assert.Empty(Cargas(v_almacen, "D"));
        // Empieza antes del inicio máximo aunque su trabajo siga después; sin plazo, se queda en su fin máximo.
        Assert.Equal([(Dia(0, 8), Dia(0, 12)), (Dia(1, 8), Dia(1, 10))], Cargas(v_almacen, "F"));
        // G has 2 h and a maximum end of day 0 at 12:00, so it takes the last 2 h before that end.
        Assert.Equal([(Dia(0, 10), Dia(0, 12))], Cargas(v_almacen, "G"));
        // The actual warnings are sorted with `Order()`, so the expected array is written in that
        // sorted order and the comparison does not depend on how the job stored them.
        Assert.Equal(
            new (TipoAviso, string?, string?)[] { (TipoAviso.SinFin, "TD", null), (TipoAviso.SuperaPlazo, "TC", null),
                (TipoAviso.Interferencia, "TA", "R"), (TipoAviso.Interferencia, "TB", "R"), (TipoAviso.Interferencia, "TC", "R") },
            v_almacen.Avisos["E"].Select(p_aviso => (p_aviso.Tipo, p_aviso.TareaCod, p_aviso.RecursoCod)).Order());
        Assert.Contains(v_almacen.Avisos["E"], p_aviso => p_aviso.Cod == "V2");
    }

    [Fact]
    public async Task ReplanificaActividad_SoloReescribeLaPrincipalYPlanificaAlrededorDeLasCargasDeOtras()
    {
        Almacen v_almacen = DameAlmacen();
        v_almacen.Recursos.Add(DameRecurso("R", [0, 1, 2, 3, 4], (8, 12), (13, 17)));
        v_almacen.Recursos.Add(DameRecurso("Q", [0], (8, 12)));
        // Capacities are listed day by day, with the morning slot before the afternoon one, so the
        // first seven cover days 0 to 2 plus day 3 from 8 to 12, which is 28 h; adding day 3 from
        // 13 to 15 gives exactly B's 30 h.
        Carga[] v_cargasDeB = [.. v_almacen.Recursos[0].Capacidades.Take(7).Select(p_capacidad => new Carga(p_capacidad.Inicio, p_capacidad.Final, 4)), new(Dia(3, 13), Dia(3, 15), 2)];
        v_almacen.Actividades["E"] =
        [
            DameActividad("X", "B", null, "Q", 4, Dia(0, 12)) with { Cargas = [new(Dia(0, 8), Dia(0, 12), 4)] },
            DameActividad("B", "A", "X", "R", 30, Dia(1, 12)) with { Cargas = v_cargasDeB, Dependencias = [new("TX")] },
            DameActividad("A", null, "B", "R", 10, Dia(4, 17))
        ];
        v_almacen.Avisos["E"] = [new("V", TipoAviso.SuperaPlazo, "TX", null, null, DateTime.Now, false)];

        await EjecutaAsync(v_almacen, p_planificador => p_planificador.ReplanificaActividadAsync("P", "E", "A", CancellationToken.None));

        // A's 10 h are placed backward from day 4 at 17:00: 4 h plus 4 h on day 4, then 2 h on day
        // 3 from 15 to 17, starting right after B's load on day 3 ends.
        Assert.Equal([(Dia(3, 15), Dia(3, 17)), (Dia(4, 8), Dia(4, 12)), (Dia(4, 13), Dia(4, 17))], Cargas(v_almacen, "A"));
        // B is compared with the original array, so its loads must come back with the same values,
        // including the hours.
        Assert.Equal(v_cargasDeB, v_almacen.Actividades["E"][1].Cargas);
        Assert.Equal([(Dia(0, 8), Dia(0, 12))], Cargas(v_almacen, "X"));
        Assert.Contains(v_almacen.Avisos["E"], p_aviso => p_aviso.Cod == "V");
    }

    [Fact]
    public async Task RecargaPlanificacionVacia_GeneraDatosDentroDeLosRangosDeLasOpciones()
    {
        Almacen v_almacen = DameAlmacen();
        v_almacen.Categorias["C"] = [new("CT", "Fabricación", TipoCategoria.Tarea, false), new("CTG", "Pedido", TipoCategoria.Tarea, true),
            new("CR", "Máquina", TipoCategoria.Recurso, false), new("CRG", "Sección", TipoCategoria.Recurso, true)];
        v_almacen.Subtareas["C"] = [new("S1", TipoSubtarea.Unico), new("S2", TipoSubtarea.Diario), new("S3", TipoSubtarea.Inicial)];

        await EjecutaAsync(v_almacen, p_planificador => p_planificador.RecargaPlanificacionAsync("P", CancellationToken.None));

        Assert.InRange(v_almacen.Tareas.Count, 64, 80);
        Assert.InRange(v_almacen.Recursos.Count, 5, 10);
        Assert.InRange(v_almacen.Articulos.Count, 5, 10);
        // The groups must partition the tasks and resources, so the per-group counts add up to the
        // totals.
        Assert.Equal(v_almacen.Tareas.Count, v_almacen.Grupos.Sum(p_grupo => p_grupo.Tareas.Count));
        Assert.Equal(v_almacen.Recursos.Count, v_almacen.Grupos.Sum(p_grupo => p_grupo.Recursos.Count));
        Assert.All(v_almacen.Tareas, p_tarea => Assert.Contains(p_tarea.Subtareas, p_subtarea => p_subtarea.Cod == "S1"));
        Assert.All(v_almacen.Recursos.SelectMany(p_recurso => p_recurso.Capacidades), p_capacidad =>
        {
            // Every generated capacity lies within the twelve-day planning range, on a weekday,
            // and starts and ends on the same date.
            Assert.InRange(p_capacidad.Inicio, Dia(0, 0), Dia(12, 0));
            Assert.InRange(p_capacidad.Inicio.DayOfWeek, DayOfWeek.Monday, DayOfWeek.Friday);
            Assert.Equal(p_capacidad.Inicio.Date, p_capacidad.Final.Date);
        });
    }

    [Fact]
    public async Task Errores_LosTrabajosRechazanCodigosQueNoExistenYOtroModoQueAtras()
    {
        Almacen v_almacen = DameAlmacen();
        // This planning exists but points to configuration "Ninguna", which is not stored.
        v_almacen.Planificaciones["SinConfiguracion"] = new("Ninguna", lunes, lunes);
        v_almacen.Actividades["E"] = [];

        await EjecutaAsync(v_almacen, async p_planificador =>
        {
            Assert.Equal("Planificación no encontrada", (await Assert.ThrowsAsync<Exception>(() => p_planificador.ReplanificaEscenarioAsync("Ninguna", "E", CancellationToken.None))).Message);
            Assert.Equal("Configuración no encontrada", (await Assert.ThrowsAsync<Exception>(() => p_planificador.ReplanificaActividadAsync("SinConfiguracion", "E", "A", CancellationToken.None))).Message);
            // Planning "P" is valid, but scenario "E" is empty, so the activity lookup fails.
            Assert.Equal("Actividad no encontrada", (await Assert.ThrowsAsync<Exception>(() => p_planificador.ReplanificaActividadAsync("P", "E", "Ninguna", CancellationToken.None))).Message);
        });
        // A separate `Almacen` and host are used so that only the mode differs from the valid
        // setup.
        await EjecutaAsync(DameAlmacen(ModoCalculo.Adelante), p_planificador =>
            Assert.ThrowsAsync<NotSupportedException>(() => p_planificador.ReplanificaEscenarioAsync("P", "E", CancellationToken.None)));
    }
}
