// Stand-in for Tekla.Common.Geometry.Angle: a plane angle kept in radians.
using System;
using System.Globalization;

namespace Tekla.Common.Geometry
{
    public struct Angle : IEquatable<Angle>
    {
        private Angle(double radians)
        {
            Radians = radians;
        }

        public double Radians { get; }

        public double Degrees => Radians * 180.0 / Math.PI;

        public double Sin => Math.Sin(Radians);

        public double Cos => Math.Cos(Radians);

        public static Angle Zero => new Angle(0);

        public static Angle FullCircle => new Angle(2 * Math.PI);

        public static Angle FromRadians(double radians) => new Angle(radians);

        public static Angle FromDegrees(double degrees) => new Angle(degrees * Math.PI / 180.0);

        public static Angle operator +(Angle a, Angle b) => new Angle(a.Radians + b.Radians);

        public static Angle operator -(Angle a, Angle b) => new Angle(a.Radians - b.Radians);

        public static Angle operator -(Angle a) => new Angle(-a.Radians);

        public static Angle operator *(Angle a, double s) => new Angle(a.Radians * s);

        public static Angle operator *(double s, Angle a) => new Angle(a.Radians * s);

        public static Angle operator /(Angle a, double s) => new Angle(a.Radians / s);

        /// <summary>The ratio of two angles, e.g. a full circle over 20 degrees gives 18.</summary>
        public static double operator /(Angle a, Angle b) => a.Radians / b.Radians;

        public static bool operator ==(Angle a, Angle b) => a.Radians == b.Radians;

        public static bool operator !=(Angle a, Angle b) => a.Radians != b.Radians;

        public bool Equals(Angle other) => Radians == other.Radians;

        public override bool Equals(object obj) => obj is Angle other && Equals(other);

        public override int GetHashCode() => Radians.GetHashCode();

        /// <summary>Degrees with the degree sign, e.g. "45°".</summary>
        public override string ToString() => Degrees.ToString("0.###", CultureInfo.InvariantCulture) + "\u00b0";
    }
}
