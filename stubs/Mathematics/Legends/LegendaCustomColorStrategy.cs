// Substituto mínimo do LegendaCustomColorStrategy da biblioteca Solribex Mathematics.
using Solribex.Mathematics.Model.Drawing;

namespace Solribex.Mathematics.Model.Legends;

/// <summary>
/// Legenda em rampa de cores: o intervalo [min, max] é dividido em faixas iguais, uma por cor, na ordem dada.
/// A opacidade (0–1) multiplica o alfa de cada cor.
/// </summary>
public sealed class LegendaCustomColorStrategy : LegendWithPaint
{
    public LegendaCustomColorStrategy(IReadOnlyList<Color> cores, double min, double max, float opacidade, Paint paint)
        : base(paint)
    {
        if (cores == null || cores.Count == 0)
            throw new ArgumentException("A legenda precisa de pelo menos uma cor.", nameof(cores));
        Cores = cores.ToArray();
        Minimo = min;
        Maximo = max;
        Opacidade = Math.Clamp(opacidade, 0f, 1f);
    }

    public IReadOnlyList<Color> Cores { get; }
    public double Minimo { get; }
    public double Maximo { get; }
    public float Opacidade { get; }

    // Valores fora de [min, max] ficam com a primeira ou a última cor.
    public override Color ObterCor(double valor)
    {
        double fracao = Maximo > Minimo ? Math.Clamp((valor - Minimo) / (Maximo - Minimo), 0, 1) : 0;
        int indice = Math.Min((int)(fracao * Cores.Count), Cores.Count - 1);
        Color cor = Cores[indice];
        return cor with { A = (byte)Math.Round(cor.A * Opacidade) };
    }
}
