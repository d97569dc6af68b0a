// Stand-in for Unity.Mathematics.double4x4: a column-major 4x4 double matrix.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Holds columns and an identity only, with no arithmetic operators or ToString detail beyond
    /// columns, unlike Unity's double4x4.
    /// </summary>
    public struct double4x4 : IEquatable<double4x4>
    {
        public double4 c0, c1, c2, c3;

        public double4x4(double4 c0, double4 c1, double4 c2, double4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        public static readonly double4x4 identity = new double4x4(new double4(1, 0, 0, 0), new double4(0, 1, 0, 0), new double4(0, 0, 1, 0), new double4(0, 0, 0, 1));

        public bool Equals(double4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is double4x4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        public override string ToString() => $"double4x4({c0}, {c1}, {c2}, {c3})";
    }
}
