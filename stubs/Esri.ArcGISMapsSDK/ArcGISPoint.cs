// Stand-in for the Esri ArcGIS Maps SDK: a point (X, Y, Z) in a spatial reference; for WGS84 X is
// the longitude, Y the latitude (degrees) and Z the altitude in metres.
namespace Esri.GameEngine.Geometry
{
    public class ArcGISPoint
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public ArcGISSpatialReference SpatialReference { get; }

        public ArcGISPoint(double x, double y, double z, ArcGISSpatialReference spatialReference)
        {
            X = x;
            Y = y;
            Z = z;
            SpatialReference = spatialReference;
        }

        public override string ToString() => $"ArcGISPoint({X}, {Y}, {Z}, {SpatialReference?.WKID})";
    }
}
