// Stand-in for Tekla.Common.Geometry.AxisAlignedBox3: a 3D box given by its min and max corners.
// Extents are half sizes: Center ± Extents gives the corners.
using System;

namespace Tekla.Common.Geometry
{
    public struct AxisAlignedBox3
    {
        public AxisAlignedBox3(Vector3 min, Vector3 max)
        {
            Min = Vector3.Min(min, max);
            Max = Vector3.Max(min, max);
        }

        public Vector3 Min { get; }

        public Vector3 Max { get; }

        public Vector3 Center => (Min + Max) * 0.5;

        public Vector3 Extents => (Max - Min) * 0.5;

        public double ExtentX => (Max.X - Min.X) * 0.5;

        public double ExtentY => (Max.Y - Min.Y) * 0.5;

        public double ExtentZ => (Max.Z - Min.Z) * 0.5;

        public AxisAlignedBox3 CreateMergedWith(AxisAlignedBox3 other) =>
            new AxisAlignedBox3(Vector3.Min(Min, other.Min), Vector3.Max(Max, other.Max));

        public AxisAlignedBox3 CreateMergedWith(Vector3 point) =>
            new AxisAlignedBox3(Vector3.Min(Min, point), Vector3.Max(Max, point));

        public override string ToString() => $"[{Min} - {Max}]";
    }
}
