// Substituto mínimo do LegendWithPaint da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>Legenda de uma camada do mapa: a cor de preenchimento de cada item e o traço (Paint) do contorno.</summary>
public abstract class LegendWithPaint
{
    protected LegendWithPaint(Paint paint) => Paint = paint;

    public Paint Paint { get; }

    // Cor de preenchimento de um item cujo valor é 'valor'.
    public abstract Color ObterCor(double valor);
}
