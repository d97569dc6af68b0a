using System;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A clothoid (Euler spiral) transition: the curvature changes linearly with the distance along
    /// the curve, from 1/startRadius to 1/endRadius. A radius of 0 or infinity stands for a straight
    /// line (curvature 0).
    /// </summary>
    public sealed class Clothoid
    {
        private const int IntegrationSteps = 64;

        private readonly Vector2 _startPoint;
        private readonly Angle _startDirection;
        private readonly double _length;
        private readonly double _startCurvature;
        private readonly double _endCurvature;
        private readonly double _sense;

        public Clothoid(Vector2 startPoint, Angle startDirection, double length, double startRadius, double endRadius, bool isCCW)
        {
            _startPoint = startPoint;
            _startDirection = startDirection;
            _length = length;
            _startCurvature = Curvature(startRadius);
            _endCurvature = Curvature(endRadius);
            _sense = isCCW ? 1d : -1d;
        }

        internal static double Curvature(double radius) => radius == 0 || double.IsInfinity(radius) ? 0 : 1 / radius;

        private double Clamp(double distance) => Math.Max(0, Math.Min(_length, distance));

        /// <summary>
        /// The heading is the integral of the curvature: k0*s + (k1 - k0)*s^2/(2L), turned by the sense.
        /// </summary>
        private double HeadingAt(double distance)
        {
            var s = Clamp(distance);
            var turn = _length > 0 ? _startCurvature * s + (_endCurvature - _startCurvature) * s * s / (2 * _length) : 0;
            return _startDirection.Radians + _sense * turn;
        }

        /// <summary>
        /// The point is the integral of the unit heading vector from the start (Simpson's rule).
        /// </summary>
        public Vector2 GetPointAt(double distance)
        {
            var s = Clamp(distance);
            double x = 0, y = 0;
            var h = s / IntegrationSteps;
            for (var i = 0; i <= IntegrationSteps; i++)
            {
                var w = i == 0 || i == IntegrationSteps ? 1 : (i % 2 == 1 ? 4 : 2);
                var heading = HeadingAt(i * h);
                x += w * Math.Cos(heading);
                y += w * Math.Sin(heading);
            }

            return _startPoint + new Vector2(x, y) * (h / 3);
        }

        /// <summary>
        /// The heading turned a quarter turn counter-clockwise, as the horizontal segments' GetTangentAt.
        /// </summary>
        public UnitVector2 GetTangentAt(double distance)
        {
            var heading = HeadingAt(distance);
            return new UnitVector2(-Math.Sin(heading), Math.Cos(heading));
        }
    }
}
