// Substituto mínimo do PositionUtm2D da biblioteca Solribex Mathematics.
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>Posição/deslocamento plano em metros (X leste, Y norte), ex.: da antena GPS até o sensor.</summary>
public readonly record struct PositionUtm2D(Metre X, Metre Y);
