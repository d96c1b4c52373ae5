// Substituto mínimo do Colors da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>Cores nomeadas usadas nas legendas do mapa (valores ARGB como no .NET).</summary>
public static class Colors
{
    public static Color Red { get; } = new(255, 255, 0, 0);
    public static Color Blue { get; } = new(255, 0, 0, 255);
    public static Color Yellow { get; } = new(255, 255, 255, 0);
    public static Color Transparent { get; } = new(0, 255, 255, 255);
}
