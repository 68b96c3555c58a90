// Stand-in del servidor Planner API y de su capa de datos: el almacén de los datos del Planner, leído de un fichero JSON y escrito de vuelta en él.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalrazo.Planner.Api.Repositorios.Abstracciones;

namespace Dalrazo.Planner.Api
{
    /// <summary>
    /// Datos del Planner que guardan los repositorios en memoria.
    /// </summary>
    public class Almacen
    {
        private static readonly JsonSerializerOptions opciones = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new JsonStringEnumConverter() } };

        /// <summary>Planificaciones por su código.</summary>
        public Dictionary<string, IRepositorioPlanificaciones.Planificacion> Planificaciones { get; set; } = [];
        /// <summary>Configuraciones por su código.</summary>
        public Dictionary<string, IRepositorioConfiguraciones.Configuracion> Configuraciones { get; set; } = [];
        /// <summary>Categorías por el código de su configuración.</summary>
        public Dictionary<string, IRepositorioCategorias.Categoria[]> Categorias { get; set; } = [];
        /// <summary>Subtareas por el código de su configuración.</summary>
        public Dictionary<string, IRepositorioSubtareas.Subtarea[]> Subtareas { get; set; } = [];
        /// <summary>Actividades por el código de su escenario.</summary>
        public Dictionary<string, List<IRepositorioActividades.Actividad>> Actividades { get; set; } = [];
        /// <summary>Avisos por el código de su escenario.</summary>
        public Dictionary<string, List<Aviso>> Avisos { get; set; } = [];
        public List<Recurso> Recursos { get; set; } = [];
        public List<Tarea> Tareas { get; set; } = [];
        public List<Grupo> Grupos { get; set; } = [];
        public List<Articulo> Articulos { get; set; } = [];

        public record Aviso(string Cod, Dalrazo.Planner.Api.Abstracciones.Modelos.TipoAviso Tipo, string? TareaCod, string? RecursoCod, string? ArticuloCod, DateTime Fecha, bool Revisado);
        public record Capacidad(DateTime Inicio, DateTime Final, decimal Horas);
        public record Cantidad(string Cod, decimal Valor);
        public record OpcionDeRecurso(int Numero, int Opcion, string RecursoCod, decimal Cantidad);

        public record Recurso(string PlanificacionCod, string Cod, string Nombre, string? Descripcion, string? Referencia, string? CategoriaCod)
        {
            public List<Capacidad> Capacidades { get; init; } = [];
        }

        public record Tarea(string PlanificacionCod, string Cod, string Nombre, string? Descripcion, string? Referencia, string? CategoriaCod, DateTime Fecha, DateTime? Plazo, bool Bloqueada)
        {
            public List<string> Dependencias { get; init; } = [];
            public List<Cantidad> Consumos { get; init; } = [];
            public List<Cantidad> Productos { get; init; } = [];
            /// <summary>Recursos que pide la tarea: nombre por número.</summary>
            public Dictionary<int, string> Recursos { get; init; } = [];
            public List<OpcionDeRecurso> Opciones { get; init; } = [];
            /// <summary>Horas por código de subtarea.</summary>
            public List<Cantidad> Subtareas { get; init; } = [];
        }

        public record Grupo(string PlanificacionCod, string Cod, string Nombre, string? Descripcion, string? Referencia, string CategoriaCod)
        {
            public List<string> Recursos { get; init; } = [];
            public List<string> Tareas { get; init; } = [];
        }

        public record Articulo(string PlanificacionCod, string Cod, string Nombre, string? Descripcion, string? Referencia, string Unidad);

        public static Almacen Lee(string p_fichero)
            => JsonSerializer.Deserialize<Almacen>(File.ReadAllText(p_fichero), opciones) ?? new Almacen();

        public void Escribe(string p_fichero)
            => File.WriteAllText(p_fichero, JsonSerializer.Serialize(this, opciones));
    }
}
