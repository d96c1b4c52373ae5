// Substituto mínimo do ShapeType da biblioteca Solribex Mathematics.
namespace Solribex.Mathematics.Model.GeoMapping;

/// <summary>Tipo de geometria de um shapefile (códigos do formato ESRI).</summary>
public enum ShapeType
{
    Undefined = 0,
    Point = 1,
    Polyline = 3,
    Polygon = 5
}
