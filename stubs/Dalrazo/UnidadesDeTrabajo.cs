// Stand-in de Dalrazo.Bd (librería del fabricante, que ningún registro sirve): solo lo que llaman el módulo y el programa anfitrión.
namespace Dalrazo.Bd.Servicios
{
    /// <summary>
    /// Unidad de trabajo sobre una base de datos.
    /// </summary>
    public interface IUnidadDeTrabajo
    {
        Task<T> EjecutaAsync<T>(Func<Task<T>> p_trabajo);
        Task EjecutaAsync(Func<Task> p_trabajo);
    }

    /// <summary>
    /// Proveedor de las unidades de trabajo por su nombre.
    /// </summary>
    public interface IProveedorDeUnidadesDeTrabajo
    {
        IUnidadDeTrabajo DameUnidadDeTrabajo(string p_nombre);
    }
}
