namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The conversion from model coordinates to a map coordinate system (as IFC's IfcMapConversion):
    /// the map position of the model origin, the map direction of the model X axis and the scale.
    /// </summary>
    public class MapConversion
    {
        public MapConversion(double eastings, double northings, double orthogonalHeight, double xAxisAbscissa, double xAxisOrdinate, double scale)
        {
            Eastings = eastings;
            Northings = northings;
            OrthogonalHeight = orthogonalHeight;
            XAxisAbscissa = xAxisAbscissa;
            XAxisOrdinate = xAxisOrdinate;
            Scale = scale;
        }

        public double Eastings { get; }

        public double Northings { get; }

        public double OrthogonalHeight { get; }

        public double XAxisAbscissa { get; }

        public double XAxisOrdinate { get; }

        public double Scale { get; }
    }
}
