// Stand-in del servidor Planner API y de su capa de datos: ejecuta un trabajo del módulo sobre los datos de un fichero JSON.
using Dalrazo.Planner.Api;
using Dalrazo.Planner.Api.Algoritmos.Abstracciones.Servicios;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

const string c_uso = "Uso: <datos.json> recarga <planificación> | replanifica <planificación> <escenario> [<actividad>] | aplica <escenario>";
try
{
    if (args.Length < 3)
    {
        throw new ArgumentException(c_uso);
    }
    Almacen v_almacen = Almacen.Lee(args[0]);
    using IHost v_host = Servidor.CreaHost(v_almacen);
    using IServiceScope v_ambito = v_host.Services.CreateScope();
    IPlanificador v_planificador = v_ambito.ServiceProvider.GetRequiredService<IPlanificador>();
    switch (args[1..])
    {
        case ["recarga", var v_planificacion]:
            await v_planificador.RecargaPlanificacionAsync(v_planificacion, CancellationToken.None);
            break;
        case ["replanifica", var v_planificacion, var v_escenario]:
            await v_planificador.ReplanificaEscenarioAsync(v_planificacion, v_escenario, CancellationToken.None);
            break;
        case ["replanifica", var v_planificacion, var v_escenario, var v_actividad]:
            await v_planificador.ReplanificaActividadAsync(v_planificacion, v_escenario, v_actividad, CancellationToken.None);
            break;
        case ["aplica", var v_escenario]:
            await v_planificador.AplicaEscenarioAsync(v_escenario, CancellationToken.None);
            break;
        default:
            throw new ArgumentException(c_uso);
    }
    v_almacen.Escribe(args[0]);

    if (args[1] == "replanifica")
    {
        foreach (var v_actividad in v_almacen.Actividades[args[3]])
        {
            Console.WriteLine($"{v_actividad.Cod} ({v_actividad.TareaCod}):");
            foreach (var v_carga in v_actividad.Cargas)
            {
                Console.WriteLine($"  {v_carga.Inicio:ddd yyyy-MM-dd HH:mm} - {v_carga.Final:HH:mm} ({v_carga.Horas:0.##} h)");
            }
        }
        foreach (var v_aviso in v_almacen.Avisos.GetValueOrDefault(args[3], []))
        {
            Console.WriteLine($"Aviso {v_aviso.Tipo}: {v_aviso.TareaCod} {v_aviso.RecursoCod}");
        }
    }
    return 0;
}
catch (Exception v_excepcion)
{
    Console.Error.WriteLine(v_excepcion.Message);
    return 1;
}
