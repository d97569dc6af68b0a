// Stand-in for Tekla.Common.Geometry.UnitVector2: a 2D direction, normalized on construction.
using System;

namespace Tekla.Common.Geometry
{
    public struct UnitVector2 : IEquatable<UnitVector2>
    {
        public UnitVector2(double x, double y)
        {
            var length = Math.Sqrt(x * x + y * y);
            if (length == 0 || double.IsNaN(length))
                throw new ArgumentException("A zero vector has no direction.");
            X = x / length;
            Y = y / length;
        }

        public double X { get; }

        public double Y { get; }

        public static UnitVector2 UnitX => new UnitVector2(1, 0);

        public static implicit operator Vector2(UnitVector2 v) => new Vector2(v.X, v.Y);

        public bool Equals(UnitVector2 other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is UnitVector2 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
    }
}
