// Substituto mínimo do Position2D da biblioteca Solribex Mathematics.
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

namespace Solribex.Mathematics.Model.Geographic;

/// <summary>Posição geográfica (latitude, longitude em graus) sobre uma Terra esférica.</summary>
public readonly record struct Position2D(ArcDegree Latitude, ArcDegree Longitude)
{
    // Raio médio da Terra (IUGG), em metros.
    public const double RaioDaTerra = 6371008.8;

    // Ponto alcançado percorrendo 'distance' por uma loxodromia (rumo constante) com rumo 'bearing'
    // (graus a partir do norte, sentido horário). Fórmula esférica de Ed Williams / Chris Veness.
    public Position2D RhumbDestinationPoint(Metre distance, ArcDegree bearing)
    {
        double delta = distance.Value / RaioDaTerra;
        double theta = Radianos(bearing.Value);
        double phi1 = Radianos(Latitude.Value);
        double lambda1 = Radianos(Longitude.Value);

        double deltaPhi = delta * Math.Cos(theta);
        double phi2 = phi1 + deltaPhi;
        // Passou do polo: volta pelo outro lado.
        if (Math.Abs(phi2) > Math.PI / 2)
            phi2 = phi2 > 0 ? Math.PI - phi2 : -Math.PI - phi2;

        double deltaPsi = Math.Log(Math.Tan(Math.PI / 4 + phi2 / 2) / Math.Tan(Math.PI / 4 + phi1 / 2));
        // Rumo leste-oeste puro: Δψ ≈ 0, usa cos φ1.
        double q = Math.Abs(deltaPsi) > 10e-12 ? deltaPhi / deltaPsi : Math.Cos(phi1);

        double deltaLambda = delta * Math.Sin(theta) / q;
        double lambda2 = lambda1 + deltaLambda;

        double longitude = (Graus(lambda2) + 540) % 360 - 180;
        return new Position2D(new ArcDegree(Graus(phi2)), new ArcDegree(longitude));
    }

    private static double Radianos(double graus) => graus * Math.PI / 180;

    private static double Graus(double radianos) => radianos * 180 / Math.PI;
}
