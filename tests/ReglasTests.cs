/*
 * Checks, through the module's own classes, the Lapso arithmetic, the free time a capacity reports
 * as loads come and go, how CalcularCargas places a task's hours forward and backward, with and
 * without division, and when CalculaAvisos raises ComienzaAntesDeDependencia. Periods are written
 * through L as a day offset from lunes plus fractional hours, and read back through Horas, so each
 * expectation is a plain (day, start, end) tuple.
 */
using Dalrazo.Planner.Api.Abstracciones.Modelos;
using Dalrazo.Planner.Api.Algoritmos.Modelos;

namespace Dalrazo.Planner.Api.Algoritmos.Tests;

/// <summary>
/// Las reglas en que se apoyan los trabajos, a través de las clases del módulo.
/// </summary>
public class ReglasTests
{
    private static readonly DateOnly lunes = new(2026, 12, 14);

    /// <summary>
    /// Hours must stay below 24, because TimeOnly.FromTimeSpan throws for a whole day; for example,
    /// L(1, 9.5, 10) is 09:30 to 10:00 on the day after lunes.
    /// </summary>
    private static Lapso L(int p_dia, double p_inicio, double p_fin)
        => new(lunes.AddDays(p_dia), TimeOnly.FromTimeSpan(TimeSpan.FromHours(p_inicio)), TimeOnly.FromTimeSpan(TimeSpan.FromHours(p_fin)));

    /// <summary>
    /// Tuples compare by value, while Lapso has no equality of its own; a null sequence becomes an
    /// empty array, so a null result fails a non-empty expectation instead of throwing.
    /// </summary>
    private static (int, double, double)[] Horas(IEnumerable<Lapso>? p_lapsos)
        => [.. (p_lapsos ?? []).Select(p_lapso => (p_lapso.Fecha.DayNumber - lunes.DayNumber, p_lapso.Inicio.ToTimeSpan().TotalHours, p_lapso.Fin.ToTimeSpan().TotalHours))];

    /// <summary>
    /// All three subtarea kinds are always present, with zero hours when not given.
    /// </summary>
    private static Tarea DameTarea(Recurso p_recurso, double p_unico, double p_diario = 0, double p_inicial = 0, IEnumerable<Tarea>? p_dependencias = null)
        => new("A", "TA", null, p_dependencias ?? [], [p_recurso],
            [new Subtarea(TipoSubtarea.Unico, p_unico), new Subtarea(TipoSubtarea.Diario, p_diario), new Subtarea(TipoSubtarea.Inicial, p_inicial)], false);

    [Fact]
    public void Lapso_RestaUnionInterseccionYALapsos()
    {
        Assert.Equal([(0, 8.0, 9.0), (0, 11.0, 12.0)], Horas(L(0, 8, 12).DameResta(L(0, 9, 11))));
        Assert.Equal([(0, 8.0, 12.0)], Horas(L(0, 8, 12).DameResta(L(1, 9, 11))));
        Assert.Empty(L(0, 9, 11).DameResta(L(0, 8, 12)));
        // Removing 11–12 first splits 8–13 into 8–11 and 12–13, and then removing 9–10 splits
        // 8–11; the final sort by start makes the order of the removed periods irrelevant.
        Assert.Equal([(0, 8.0, 9.0), (0, 10.0, 11.0), (0, 12.0, 13.0)], Horas(L(0, 8, 13).DameRestaMultiple([L(0, 11, 12), L(0, 9, 10)])));

        // Periods that only touch at 10:00 are joined, although their intersection a few lines
        // below is null.
        Assert.Equal([(0, 8.0, 12.0)], Horas([L(0, 8, 10).DameUnion(L(0, 10, 12))!]));
        Assert.Null(L(0, 8, 10).DameUnion(L(0, 11, 12)));
        Assert.Null(L(0, 8, 10).DameUnion(L(1, 8, 10)));

        Assert.Equal([(0, 9.0, 10.0)], Horas([L(0, 8, 10).DameInterseccion(L(0, 9, 12))!]));
        Assert.Null(L(0, 8, 10).DameInterseccion(L(0, 10, 12)));
        Assert.Equal([(0, 9.0, 10.0)], Horas([new[] { L(0, 8, 12), L(0, 9, 10), L(0, 7, 11) }.Interseccion()]));

        // The range from 22:00 to 02:00 crosses two midnights, so it becomes three pieces; the
        // second range follows them, unsorted.
        Lapso[] v_lapsos = [.. Lapso.ALapsos([(lunes.ToDateTime(new TimeOnly(22, 0)), lunes.AddDays(2).ToDateTime(new TimeOnly(2, 0))), (lunes.ToDateTime(new TimeOnly(8, 0)), lunes.ToDateTime(new TimeOnly(9, 0)))])];
        // Only the starts are compared, because pieces cut at midnight end at TimeOnly.MaxValue,
        // which is not a whole hour.
        Assert.Equal([(0, 22.0), (1, 0.0), (2, 0.0), (0, 8.0)], v_lapsos.Select(p_lapso => (p_lapso.Fecha.DayNumber - lunes.DayNumber, p_lapso.Inicio.ToTimeSpan().TotalHours)));
        Assert.Equal(TimeOnly.MaxValue, v_lapsos[1].Fin);
        Assert.Equal(new TimeOnly(2, 0), v_lapsos[2].Fin);
    }

    [Fact]
    public void Capacidad_LapsosLibresTrasMeterYSacarCargas()
    {
        Recurso v_recurso = new("R", [L(0, 8, 12)]);
        Capacidad v_capacidad = v_recurso.PrimeraCapacidad;
        Lapso v_primera = L(0, 9, 10);
        v_capacidad.MeteCarga(v_primera);
        v_capacidad.MeteCarga(L(0, 11, 12));
        Assert.Equal([(0, 8.0, 9.0), (0, 10.0, 11.0)], Horas(v_capacidad.LapsosLibres));

        v_capacidad.SacaCarga(v_primera);
        // Once 9–10 is taken out, the free periods 8–9, 9–10 and 10–11 are expected as a single
        // merged period.
        Assert.Equal([(0, 8.0, 11.0)], Horas(v_capacidad.LapsosLibres));
    }

    [Fact]
    public void CalcularCargas_HaciaAdelanteYHaciaAtrasConTiempoInicialYDiario()
    {
        Recurso v_recurso = new("R", [L(0, 8, 12), L(1, 8, 12)]);
        DateTime v_lunes = lunes.ToDateTime(TimeOnly.MinValue);
        DateTime v_martes12 = lunes.AddDays(1).ToDateTime(new TimeOnly(12, 0));

        // Going forward from Monday midnight, 6 hours fill Monday's 4 and then 2 more on Tuesday.
        Assert.Equal([(0, 8.0, 12.0), (1, 8.0, 10.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6), v_lunes, null, null, null, true)));
        // Ending at Tuesday 12:00, the same 6 hours fill Tuesday and the last 2 hours of Monday.
        Assert.Equal([(0, 10.0, 12.0), (1, 8.0, 12.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6), null, null, null, v_martes12, true, true, true)));
        // The 8 expected hours equal 6 plus 1 for each of the two days used.
        Assert.Equal([(0, 8.0, 12.0), (1, 8.0, 12.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6, p_diario: 1), v_lunes, null, null, null, true)));
        Assert.Equal([(0, 8.0, 12.0), (1, 8.0, 11.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6, p_inicial: 0.5), v_lunes, null, null, null, true)));
        // El fin mínimo limita solo el fin hacia atrás, y el inicio máximo solo el inicio hacia adelante.
        Assert.Equal([(0, 10.0, 12.0), (1, 8.0, 12.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6), null, null, lunes.AddDays(1).ToDateTime(new TimeOnly(10, 0)), v_martes12, true, true, true)));
        // A third argument of Monday 07:00, before capacity opens at 08:00, is expected to leave
        // no valid placement.
        Assert.Null(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6), v_lunes, lunes.ToDateTime(new TimeOnly(7, 0)), null, null, true));
    }

    [Fact]
    public void CalcularCargas_SinDivisionTomaUnSoloTramoSeguidoONinguno()
    {
        Recurso v_recurso = new("R", [L(0, 8, 12), L(1, 8, 12)]);
        v_recurso.PrimeraCapacidad.MeteCarga(L(0, 10, 11));
        DateTime v_lunes = lunes.ToDateTime(TimeOnly.MinValue);

        Assert.Equal([(0, 8.0, 10.0), (0, 11.0, 12.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 3), v_lunes, null, null, null, true)));
        // Without division, the free 8–10 is cut off by the load, so the expected run starts at
        // 11:00 and continues into Tuesday.
        Assert.Equal([(0, 11.0, 12.0), (1, 8.0, 10.0)], Horas(Algoritmo.CalcularCargas(DameTarea(v_recurso, 3), v_lunes, null, null, null, false)));
        // Only 5 hours follow the load, which is fewer than the 6 needed.
        Assert.Null(Algoritmo.CalcularCargas(DameTarea(v_recurso, 6), v_lunes, null, null, null, false));
    }

    [Fact]
    public void CalculaAvisos_ComienzaAntesDeDependencia()
    {
        Tarea v_dependencia = DameTarea(new Recurso("R", [L(0, 8, 12), L(1, 8, 12)]), 1);
        Tarea v_tarea = DameTarea(new Recurso("S", [L(1, 8, 12)]), 1, p_dependencias: [v_dependencia]);
        // The dependency has no loads yet, and the warning is still expected.
        Algoritmo.AsignarCargas(v_tarea, [L(1, 9, 10)], true);
        Predicate<Aviso> v_comienzaAntes = p_aviso => p_aviso.Tipo == TipoAviso.ComienzaAntesDeDependencia;
        Assert.Contains(Algoritmo.CalculaAvisos([v_tarea]), v_comienzaAntes);

        // With the dependency ending at 9:00, when the task starts, the warning is no longer
        // expected.
        Algoritmo.AsignarCargas(v_dependencia, [L(1, 8, 9)], true);
        Assert.DoesNotContain(Algoritmo.CalculaAvisos([v_tarea]), v_comienzaAntes);

        // Ending at 11:00, after the task's 9:00 start, brings the warning back.
        Algoritmo.AsignarCargas(v_dependencia, [L(1, 10, 11)], true);
        Assert.Contains(Algoritmo.CalculaAvisos([v_tarea]), v_comienzaAntes);
    }
}
