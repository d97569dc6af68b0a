// Stand-in for Unity.Mathematics.double3: a three-component double vector.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Has no == or != operators (componentwise in Unity, giving a bool3), no swizzles and no %,
    /// unlike Unity's double3; conversions match Unity's.
    /// </summary>
    public struct double3 : IEquatable<double3>
    {
        public double x, y, z;

        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double3(double v) { x = v; y = v; z = v; }
        public double3(float3 v) { x = v.x; y = v.y; z = v.z; }

        public static double3 zero => default;

        public static implicit operator double3(double v) => new double3(v);
        public static implicit operator double3(float3 v) => new double3(v);
        public static explicit operator float3(double3 v) => new float3((float)v.x, (float)v.y, (float)v.z);

        public static double3 operator +(double3 a, double3 b) => new double3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new double3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator -(double3 a) => new double3(-a.x, -a.y, -a.z);
        public static double3 operator *(double3 a, double3 b) => new double3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static double3 operator *(double3 a, double b) => new double3(a.x * b, a.y * b, a.z * b);
        public static double3 operator *(double a, double3 b) => new double3(a * b.x, a * b.y, a * b.z);
        public static double3 operator /(double3 a, double b) => new double3(a.x / b, a.y / b, a.z / b);

        public bool Equals(double3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object o) => o is double3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }
}
