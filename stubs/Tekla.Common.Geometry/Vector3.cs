// Stand-in for Tekla.Common.Geometry.Vector3: a 3D vector of doubles.
using System;

namespace Tekla.Common.Geometry
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Vector3 Zero => new Vector3(0, 0, 0);

        public double SquaredLength => X * X + Y * Y + Z * Z;

        public double Length => Math.Sqrt(SquaredLength);

        public double Dot(Vector3 other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector3 Cross(Vector3 o) => new Vector3(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public double DistanceTo(Vector3 other) => (other - this).Length;

        /// <summary>False for a zero (or non-finite) vector, which has no direction.</summary>
        public bool TryGetNormalized(out UnitVector3 normalized)
        {
            var length = Length;
            if (length > 0 && !double.IsInfinity(length) && !double.IsNaN(length))
            {
                normalized = UnitVector3.FromNormalized(X / length, Y / length, Z / length);
                return true;
            }

            normalized = UnitVector3.UnitX;
            return false;
        }

        public UnitVector3 GetNormalized()
        {
            if (!TryGetNormalized(out var normalized))
                throw new InvalidOperationException("A zero vector cannot be normalized.");
            return normalized;
        }

        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));

        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public static Vector3 operator *(double s, Vector3 a) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public static Vector3 operator /(Vector3 a, double s) => new Vector3(a.X / s, a.Y / s, a.Z / s);

        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);

        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => FormattableString.Invariant($"({X}, {Y}, {Z})");
    }
}
