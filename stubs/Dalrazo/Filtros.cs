// Stand-in de Dalrazo.Filtros (librería del fabricante, que ningún registro sirve): solo lo que llaman el módulo y el programa anfitrión.
namespace Dalrazo.Filtros
{
    /// <summary>
    /// Condición de filtrado; la que devuelve Crea no filtra nada.
    /// </summary>
    public class Condicion
    {
        public static Condicion Crea() => new();
    }

    /// <summary>
    /// Ordenación; la que devuelve Crea deja el orden de origen.
    /// </summary>
    public class Ordenacion
    {
        public static Ordenacion Crea() => new();
    }
}
