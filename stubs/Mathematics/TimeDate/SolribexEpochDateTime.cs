// Substituto mínimo do SolribexEpochDateTime da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.TimeDate;

/// <summary>Instante em milissegundos desde a época Solribex (2000-01-01 00:00:00 UTC).</summary>
public readonly record struct SolribexEpochDateTime(long Milissegundos)
{
    public static readonly DateTime Epoca = new(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static SolribexEpochDateTime Now => FromDateTime(DateTime.UtcNow);

    // Horários locais ou sem tipo definido são tratados como hora local e convertidos para UTC.
    public static SolribexEpochDateTime FromDateTime(DateTime data) =>
        new((data.ToUniversalTime() - Epoca).Ticks / TimeSpan.TicksPerMillisecond);

    public DateTime ToDateTime() => Epoca.AddMilliseconds(Milissegundos);

    public override string ToString() => ToDateTime().ToString("O");
}
