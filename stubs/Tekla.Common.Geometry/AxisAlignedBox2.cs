// Stand-in for Tekla.Common.Geometry.AxisAlignedBox2: a 2D box given by its min and max corners.
using System;

namespace Tekla.Common.Geometry
{
    public struct AxisAlignedBox2
    {
        public AxisAlignedBox2(Vector2 min, Vector2 max)
        {
            Min = Vector2.Min(min, max);
            Max = Vector2.Max(min, max);
        }

        public Vector2 Min { get; }

        public Vector2 Max { get; }

        public double MinX => Min.X;

        public double MinY => Min.Y;

        public double MaxX => Max.X;

        public double MaxY => Max.Y;

        public AxisAlignedBox2 CreateMergedWith(AxisAlignedBox2 other) =>
            new AxisAlignedBox2(Vector2.Min(Min, other.Min), Vector2.Max(Max, other.Max));

        public override string ToString() => $"[{Min} - {Max}]";
    }
}
