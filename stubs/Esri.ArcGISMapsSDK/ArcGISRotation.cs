// Stand-in for the Esri ArcGIS Maps SDK: heading (clockwise from north), pitch (0 looks straight
// down, 90 at the horizon) and roll, in degrees, relative to the local surface.
namespace Esri.GameEngine.Geometry
{
    public struct ArcGISRotation
    {
        public double Heading { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }

        public ArcGISRotation(double heading, double pitch, double roll)
        {
            Heading = heading;
            Pitch = pitch;
            Roll = roll;
        }

        public override string ToString() => $"ArcGISRotation({Heading}, {Pitch}, {Roll})";
    }
}
