// Substituto mínimo do ShapeMap da biblioteca Solribex Mathematics.
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Mathematics.Model.GeoMapping;

/// <summary>Mapa em memória com a geometria importada de um shapefile de um tipo.</summary>
public class ShapeMap
{
    public ShapeMap(ShapeType shapeType) => ShapeType = shapeType;

    public ShapeType ShapeType { get; }

    // Feições de ponto com o valor da 1ª coluna de atributos (lido pela conversão ToInformacaoShapePonto).
    public List<PontoShape> Pontos { get; } = new();
}

/// <summary>Ponto de um shapefile: posição e o valor numérico da 1ª coluna de atributos.</summary>
public readonly record struct PontoShape(Position2D Posicao, double Coluna1);
