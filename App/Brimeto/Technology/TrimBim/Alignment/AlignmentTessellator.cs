using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// Turns an alignment curve into 3D line segments for drawing and picking. Straight horizontal
    /// segments stay one line; curved ones are cut so that the chord strays from the curve by at
    /// most the tolerance.
    /// </summary>
    public class AlignmentTessellator
    {
        private readonly double _tolerance;

        public AlignmentTessellator(double tolerance)
        {
            _tolerance = tolerance;
        }

        /// <summary>
        /// The line segments of the last built curve, in order along the alignment.
        /// </summary>
        public List<LineSegment> LineSegments { get; } = new List<LineSegment>();

        public void Build(AlignmentCurve curve)
        {
            LineSegments.Clear();
            var distance = curve.HorizontalCurve.StartAlongDistance;
            foreach (var segment in curve.HorizontalCurve.Segments)
            {
                var count = segment is HorizontalLineSegment ? 1 : Math.Max(1, (int)Math.Ceiling(segment.SegmentLength / Step(segment)));
                var previous = PointAt(curve, distance);
                for (var i = 1; i <= count; i++)
                {
                    var next = PointAt(curve, distance + segment.SegmentLength * i / count);
                    LineSegments.Add(new LineSegment(previous, next));
                    previous = next;
                }

                distance += segment.SegmentLength;
            }
        }

        /// <summary>
        /// The chord length whose sagitta on the tightest radius of the segment equals the tolerance: sqrt(8 R tol).
        /// </summary>
        private double Step(IHorizontalSegment segment)
        {
            var radius = double.PositiveInfinity;
            if (segment is HorizontalCircularArcSegment arc)
                radius = arc.Radius;
            if (segment is HorizontalTransitionArcSegment transition)
                radius = Math.Min(Tightest(transition.StartRadius), Tightest(transition.EndRadius));
            return double.IsInfinity(radius) ? segment.SegmentLength : Math.Max(Math.Sqrt(8 * radius * _tolerance), 1e-3);
        }

        private static double Tightest(double radius) => radius == 0 ? double.PositiveInfinity : Math.Abs(radius);

        /// <summary>
        /// The 3D point where the profile covers the distance, else the plan point at height 0.
        /// </summary>
        private static Vector3 PointAt(AlignmentCurve curve, double distance)
        {
            if (curve.TryGetPointAt(distance, out var point))
                return point;
            curve.HorizontalCurve.TryGetPointAt(distance, out var planPoint);
            return new Vector3(planPoint.X, planPoint.Y, 0);
        }

        /// <summary>
        /// One straight piece of a tessellated alignment.
        /// </summary>
        public struct LineSegment
        {
            public LineSegment(Vector3 startPosition, Vector3 endPosition)
            {
                StartPosition = startPosition;
                EndPosition = endPosition;
            }

            public Vector3 StartPosition { get; }

            public Vector3 EndPosition { get; }
        }
    }
}
