// Substituto mínimo do Color da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>Cor ARGB de 8 bits por canal.</summary>
public readonly record struct Color(byte A, byte R, byte G, byte B)
{
    // Cor opaca (alfa 255) a partir de vermelho, verde e azul.
    public Color(byte r, byte g, byte b) : this(255, r, g, b) { }
}
