// Stand-in for Tekla.Common.Geometry.AffineTransform2: a 2D placement made of two axes, an origin
// and a uniform scale; a point (x, y) maps to Origin + Scale * (x * AxisX + y * AxisY).
namespace Tekla.Common.Geometry
{
    public struct AffineTransform2
    {
        public AffineTransform2(UnitVector2 axisX, UnitVector2 axisY, Vector2 origin, double scale)
        {
            AxisX = axisX;
            AxisY = axisY;
            Origin = origin;
            Scale = scale;
        }

        public static AffineTransform2 Identity => new AffineTransform2(UnitVector2.UnitX, new UnitVector2(0, 1), Vector2.Zero, 1);

        public UnitVector2 AxisX { get; }

        public UnitVector2 AxisY { get; }

        public Vector2 Origin { get; }

        public double Scale { get; }
    }
}
