// Stand-in for Unity.Mathematics.double4: a four-component double vector.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Only addition, scaling and the xyz swizzle are given; Unity's double4 has the full operator
    /// and swizzle set.
    /// </summary>
    public struct double4 : IEquatable<double4>
    {
        public double x, y, z, w;

        public double4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public double4(double3 xyz, double w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }

        public double3 xyz { get => new double3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }

        public static double4 operator +(double4 a, double4 b) => new double4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static double4 operator *(double4 a, double b) => new double4(a.x * b, a.y * b, a.z * b, a.w * b);

        public bool Equals(double4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is double4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"double4({x}, {y}, {z}, {w})";
    }
}
