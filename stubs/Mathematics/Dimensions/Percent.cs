// Substituto mínimo do Percent da biblioteca Solribex Mathematics.
using System.Globalization;

namespace Solribex.Mathematics.Model.Dimensions;

/// <summary>Percentual em unidades de por cento (0–100), não fração 0–1.</summary>
public readonly record struct Percent(double Value)
{
    public override string ToString() => Value.ToString("0.##", CultureInfo.InvariantCulture) + " %";
}
