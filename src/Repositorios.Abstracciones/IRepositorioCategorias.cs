using Dalrazo.Planner.Api.Abstracciones.Modelos;

namespace Dalrazo.Planner.Api.Repositorios.Abstracciones
{
    /// <summary>
    /// Repositorio de las categorías de las configuraciones.
    /// </summary>
    public interface IRepositorioCategorias
    {
        public record Categoria(string Cod, string? Nombre, TipoCategoria Tipo, bool Grupal);

        Task<Categoria[]> DameCategoriasAsync(string p_configuracionCod);
    }
}
