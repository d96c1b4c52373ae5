// Substituto mínimo do CoarseSolribexEpochDateTime da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.TimeDate;

/// <summary>Instante em segundos inteiros desde a época Solribex, com o calendário (UTC) decomposto.</summary>
public readonly record struct CoarseSolribexEpochDateTime(uint Segundos)
{
    public static CoarseSolribexEpochDateTime Now => FromDateTime(DateTime.UtcNow);

    // Descarta a fração de segundo. Horários locais ou sem tipo definido são convertidos para UTC.
    public static CoarseSolribexEpochDateTime FromDateTime(DateTime data) =>
        new((uint)((data.ToUniversalTime() - SolribexEpochDateTime.Epoca).Ticks / TimeSpan.TicksPerSecond));

    public DateTime ToDateTime() => SolribexEpochDateTime.Epoca.AddSeconds(Segundos);

    public Year Year => new(ToDateTime().Year);
    public int Month => ToDateTime().Month;
    public int Day => ToDateTime().Day;
    public int Hour => ToDateTime().Hour;
    public int Minute => ToDateTime().Minute;

    public override string ToString() => ToDateTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
}

/// <summary>Ano civil; Value é o número do ano (ex.: 2024).</summary>
public readonly record struct Year(int Value);
