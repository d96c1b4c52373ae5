// Substituto mínimo do Metre da biblioteca Solribex Mathematics.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions.Length;

/// <summary>Comprimento em metros (SI). A igualdade é por valor.</summary>
public readonly record struct Metre(double Value)
{
    // Divide uma largura em partes iguais (ex.: largura do trabalho pelo número de seções).
    public static Metre operator /(Metre metro, double divisor) => new(metro.Value / divisor);

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " m";
}
