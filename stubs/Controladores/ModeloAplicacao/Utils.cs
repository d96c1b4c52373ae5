// Substituto mínimo dos métodos de extensão da camada de modelo de aplicação do produto (ModeloAplicacao.Silvicultura.Utils).
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;

public static class ExtensoesSilvicultura
{
    /// <summary>Verdadeiro quando os dois valores diferem no máximo <paramref name="tolerancia"/>.</summary>
    public static bool ApproximatelyEquals(this float value, float other, float tolerancia = 0.001f)
        => Math.Abs(value - other) <= tolerancia;

    /// <summary>Acrescenta todos os itens à coleção, na ordem.</summary>
    public static void AddRange<T>(this ICollection<T> colecao, IEnumerable<T> itens)
    {
        foreach (var item in itens)
            colecao.Add(item);
    }
}
