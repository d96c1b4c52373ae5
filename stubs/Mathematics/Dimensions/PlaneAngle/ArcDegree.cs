// Substituto mínimo do ArcDegree da biblioteca Solribex Mathematics.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle;

/// <summary>Ângulo plano em graus (latitude, longitude, rumo a partir do norte no sentido horário).</summary>
public readonly record struct ArcDegree(double Value)
{
    public static ArcDegree Degree180 { get; } = new(180);

    public static ArcDegree operator +(ArcDegree a, ArcDegree b) => new(a.Value + b.Value);

    // Normaliza o ângulo para o intervalo [0°, 360°), ex.: 270° + 180° → 90°.
    public ArcDegree AbsAngle()
    {
        double graus = Value % 360;
        return new ArcDegree(graus < 0 ? graus + 360 : graus);
    }

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + "°";
}
