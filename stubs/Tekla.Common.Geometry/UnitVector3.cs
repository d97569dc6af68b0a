// Stand-in for Tekla.Common.Geometry.UnitVector3: a 3D direction, normalized on construction.
using System;

namespace Tekla.Common.Geometry
{
    public struct UnitVector3 : IEquatable<UnitVector3>
    {
        public UnitVector3(double x, double y, double z)
        {
            var length = Math.Sqrt(x * x + y * y + z * z);
            if (length == 0 || double.IsNaN(length))
                throw new ArgumentException("A zero vector has no direction.");
            X = x / length;
            Y = y / length;
            Z = z / length;
        }

        private UnitVector3(double x, double y, double z, bool normalized)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal static UnitVector3 FromNormalized(double x, double y, double z) => new UnitVector3(x, y, z, true);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static UnitVector3 UnitX => new UnitVector3(1, 0, 0, true);

        public static UnitVector3 UnitY => new UnitVector3(0, 1, 0, true);

        public static UnitVector3 UnitZ => new UnitVector3(0, 0, 1, true);

        public double Dot(Vector3 other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector3 Cross(Vector3 o) => ((Vector3)this).Cross(o);

        public static implicit operator Vector3(UnitVector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static Vector3 operator *(UnitVector3 a, double s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public static Vector3 operator *(double s, UnitVector3 a) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public bool Equals(UnitVector3 other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is UnitVector3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => FormattableString.Invariant($"({X}, {Y}, {Z})");
    }
}
