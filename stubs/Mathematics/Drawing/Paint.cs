// Substituto mínimo do Paint da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.Drawing;

/// <summary>Estilo do traço de uma camada do mapa: espessura, cor e suavização.</summary>
public sealed class Paint
{
    public Paint(float thickness, Color paintColor, bool antialias = false)
    {
        Thickness = thickness;
        PaintColor = paintColor;
        Antialias = antialias;
    }

    public float Thickness { get; }
    public Color PaintColor { get; }
    public bool Antialias { get; }
}
