// Substituto mínimo do ArcDegreePerSecond da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Dimensions.Speed;

/// <summary>Velocidade angular (taxa de guinada) em graus por segundo.</summary>
public readonly record struct ArcDegreePerSecond(double Value);
