// Substituto mínimo do LegendaFixa da biblioteca Solribex Mathematics.
using Solribex.Mathematics.Model.Drawing;

namespace Solribex.Mathematics.Model.Legends;

/// <summary>Legenda fixa: todo item da camada recebe a mesma cor, qualquer que seja o seu valor.</summary>
public sealed class LegendaFixa : LegendWithPaint
{
    public LegendaFixa(Color cor, Paint paint) : base(paint) => Cor = cor;

    public Color Cor { get; }

    public override Color ObterCor(double valor) => Cor;
}
