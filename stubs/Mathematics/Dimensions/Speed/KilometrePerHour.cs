// Substituto mínimo do KilometrePerHour da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Dimensions.Speed;

/// <summary>Velocidade linear em km/h (velocidade do veículo / GPS).</summary>
public readonly record struct KilometrePerHour(float Value);
