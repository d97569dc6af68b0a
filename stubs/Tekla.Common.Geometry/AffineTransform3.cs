// Stand-in for Tekla.Common.Geometry.AffineTransform3: a 3D placement made of three axes, an
// origin and a uniform scale; a point p maps to Origin + Scale * (p.X * AxisX + p.Y * AxisY + p.Z * AxisZ).
namespace Tekla.Common.Geometry
{
    public struct AffineTransform3
    {
        public AffineTransform3(UnitVector3 axisX, UnitVector3 axisY, UnitVector3 axisZ, Vector3 origin, double scale)
        {
            AxisX = axisX;
            AxisY = axisY;
            AxisZ = axisZ;
            Origin = origin;
            Scale = scale;
        }

        public AffineTransform3(UnitVector3 axisX, UnitVector3 axisY, UnitVector3 axisZ, Vector3 origin)
            : this(axisX, axisY, axisZ, origin, 1)
        {
        }

        /// <summary>A pure rotation: the axes at the origin, unit scale.</summary>
        public AffineTransform3(UnitVector3 axisX, UnitVector3 axisY, UnitVector3 axisZ)
            : this(axisX, axisY, axisZ, Vector3.Zero, 1)
        {
        }

        public static AffineTransform3 Identity => new AffineTransform3(UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ, Vector3.Zero, 1);

        public UnitVector3 AxisX { get; }

        public UnitVector3 AxisY { get; }

        public UnitVector3 AxisZ { get; }

        public Vector3 Origin { get; }

        public double Scale { get; }

        public Vector3 Transform(Vector3 point) => Origin + Rotate(point) * Scale;

        /// <summary>Directions are only turned: neither the origin nor the scale applies.</summary>
        public UnitVector3 Transform(UnitVector3 direction) => Unit(Rotate(direction));

        /// <summary>
        /// Composes the two: the result maps a point first by <paramref name="inner"/>, then by this.
        /// </summary>
        public AffineTransform3 Transform(AffineTransform3 inner) =>
            new AffineTransform3(
                Unit(Rotate(inner.AxisX)),
                Unit(Rotate(inner.AxisY)),
                Unit(Rotate(inner.AxisZ)),
                Transform(inner.Origin),
                Scale * inner.Scale);

        /// <summary>The axis-aligned box around the eight transformed corners.</summary>
        public AxisAlignedBox3 Transform(AxisAlignedBox3 box)
        {
            var min = box.Min;
            var max = box.Max;
            var first = Transform(min);
            var result = new AxisAlignedBox3(first, first);
            for (var i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
                result = result.CreateMergedWith(Transform(corner));
            }

            return result;
        }

        private Vector3 Rotate(Vector3 v) => AxisX * v.X + AxisY * v.Y + AxisZ * v.Z;

        // A zero result (from a default transform) stays zero instead of failing.
        private static UnitVector3 Unit(Vector3 v) => v.TryGetNormalized(out var unit) ? unit : default;

        public override string ToString() => $"X {AxisX}, Y {AxisY}, Z {AxisZ}, origin {Origin}, scale {Scale}";
    }
}
