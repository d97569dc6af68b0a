// Stand-in for Unity.Mathematics.double2: a two-component double vector.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Has only addition, subtraction and scaling by a double, and no == operator or swizzles as
    /// Unity's double2 has.
    /// </summary>
    public struct double2 : IEquatable<double2>
    {
        public double x, y;

        public double2(double x, double y) { this.x = x; this.y = y; }

        public static double2 operator +(double2 a, double2 b) => new double2(a.x + b.x, a.y + b.y);
        public static double2 operator -(double2 a, double2 b) => new double2(a.x - b.x, a.y - b.y);
        public static double2 operator *(double2 a, double b) => new double2(a.x * b, a.y * b);

        public bool Equals(double2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object o) => o is double2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"double2({x}, {y})";
    }
}
