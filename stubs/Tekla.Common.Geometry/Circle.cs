// Stand-in for Tekla.Common.Geometry.Circle: a circle in 3D given by centre, plane normal and
// radius. Angles on it are measured from a reference direction in its plane, turning
// counter-clockwise about the normal.
using System;

namespace Tekla.Common.Geometry
{
    public struct Circle
    {
        private readonly UnitVector3 _axisX;
        private readonly UnitVector3 _axisY;

        /// <summary>Angle zero lies along <paramref name="referenceDirection"/>, projected into the plane.</summary>
        public Circle(Vector3 center, UnitVector3 normal, double radius, Vector3 referenceDirection)
        {
            Center = center;
            Normal = normal;
            Radius = radius;
            var inPlane = referenceDirection - (Vector3)normal * normal.Dot(referenceDirection);
            if (!inPlane.TryGetNormalized(out _axisX))
                _axisX = AnyPerpendicular(normal);
            _axisY = normal.Cross(_axisX).GetNormalized();
        }

        /// <summary>Angle zero lies along a fixed direction perpendicular to the normal.</summary>
        public Circle(Vector3 center, UnitVector3 normal, double radius)
            : this(center, normal, radius, AnyPerpendicular(normal))
        {
        }

        public Vector3 Center { get; }

        public UnitVector3 Normal { get; }

        public double Radius { get; }

        /// <summary>The unit direction from the centre to the circle point at the given angle.</summary>
        public UnitVector3 GetRadiusDirection(Angle angle) => (_axisX * angle.Cos + _axisY * angle.Sin).GetNormalized();

        public Vector3 GetPointAt(Angle angle) => Center + GetRadiusDirection(angle) * Radius;

        private static UnitVector3 AnyPerpendicular(UnitVector3 normal)
        {
            // Crosses with the world axis least aligned with the normal, so the result is never tiny.
            var ax = Math.Abs(normal.X);
            var ay = Math.Abs(normal.Y);
            var az = Math.Abs(normal.Z);
            var axis = ax <= ay && ax <= az ? UnitVector3.UnitX : ay <= az ? UnitVector3.UnitY : UnitVector3.UnitZ;
            return normal.Cross(axis).GetNormalized();
        }
    }
}
