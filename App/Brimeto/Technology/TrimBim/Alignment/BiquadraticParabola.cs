using System;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A biquadratic parabola transition: the curvature grows from 1/startRadius with the square of
    /// the distance up to the middle of the curve and approaches 1/endRadius with the square of the
    /// remaining distance, so curvature and its rate are smooth at both ends. A radius of 0 or
    /// infinity stands for a straight line.
    /// </summary>
    public sealed class BiquadraticParabola
    {
        private const int IntegrationSteps = 64;

        private readonly Vector2 _startPoint;
        private readonly Angle _startDirection;
        private readonly double _length;
        private readonly double _startCurvature;
        private readonly double _endCurvature;
        private readonly double _sense;

        public BiquadraticParabola(Vector2 startPoint, Angle startDirection, double length, double startRadius, double endRadius, bool isCCW)
        {
            _startPoint = startPoint;
            _startDirection = startDirection;
            _length = length;
            _startCurvature = Clothoid.Curvature(startRadius);
            _endCurvature = Clothoid.Curvature(endRadius);
            _sense = isCCW ? 1d : -1d;
        }

        /// <summary>
        /// The integral of the curvature k0 + 2(k1 - k0)(s/L)^2 on the first half and
        /// k1 - 2(k1 - k0)((L - s)/L)^2 on the second half.
        /// </summary>
        private double HeadingAt(double distance)
        {
            var s = Math.Max(0, Math.Min(_length, distance));
            double turn = 0;
            if (_length > 0)
            {
                var k0 = _startCurvature;
                var dk = _endCurvature - _startCurvature;
                var half = _length / 2;
                var l2 = _length * _length;
                if (s <= half)
                {
                    turn = k0 * s + 2 * dk * s * s * s / (3 * l2);
                }
                else
                {
                    var rest = _length - s;
                    turn = k0 * half + dk * _length / 12
                        + _endCurvature * (s - half) - 2 * dk * (half * half * half - rest * rest * rest) / (3 * l2);
                }
            }

            return _startDirection.Radians + _sense * turn;
        }

        /// <summary>
        /// The point is the integral of the unit heading vector from the start (Simpson's rule).
        /// </summary>
        public Vector2 GetPointAt(double distance)
        {
            var s = Math.Max(0, Math.Min(_length, distance));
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
    }
}
