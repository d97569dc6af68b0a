using System;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// Curve segment within an alignment's horizontal stationing that represents a transition curve (e.g. Spiral, Parabola) 
    /// </summary>
    [DebuggerDisplay("HorizontalTransitionArcSegment, Length {SegmentLength}")]
    public sealed class HorizontalTransitionArcSegment : IHorizontalSegment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startTag">The horizontal alignment element tag of the PI that starts this curve segment.</param>
        /// <param name="endTag">The horizontal alignment element tag of the PI that ends this curve segment.</param>
        /// <param name="startPoint">The start point in station space.</param>
        /// <param name="startDirection">The start direction, as a machine heading.</param>
        /// <param name="segmentLength">The segment length.</param>
        /// <param name="startRadius">The start radius (may be infinity for straight lines).</param>
        /// <param name="endRadius">The end radius (may be infinity for straight lines).</param>
        /// <param name="isStartCCW">Whether the transition has the same rotation sense as the start arc segment.</param>
        /// <param name="isEndCCW">Whether the transition has the same rotation sense as the end arc segment.</param>
        /// <param name="type">The type of transition.</param>
        public HorizontalTransitionArcSegment(string startTag, string endTag, Vector2 startPoint, Angle startDirection, double segmentLength,
            double startRadius, double endRadius, bool isStartCCW, bool isEndCCW, HorizontalTransitionCurveType type)
        {
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartPoint = startPoint;
            this.StartDirection = startDirection;
            this.SegmentLength = segmentLength;
            this.StartRadius = startRadius;
            this.EndRadius = endRadius;
            this.IsStartCCW = isStartCCW;
            this.IsEndCCW = isEndCCW;
            this.Type = type;
        }

        /// <summary>
        /// Gets the horizontal alignment element tag of the PI that begins this curve segment.
        /// </summary>
        public string StartTag { get; }

        /// <summary>
        /// Gets the horizontal alignment element tag of the PI that ends this curve segment.
        /// </summary>
        public string EndTag { get; }

        /// <summary>
        /// Gets the point at which this segment starts.
        /// </summary>
        public Vector2 StartPoint { get; }

        /// <summary>
        /// Gets the direction this segment starts in.
        /// </summary>
        public Angle StartDirection { get; }

        /// <summary>
        /// Gets the length of this segment
        /// </summary>
        public double SegmentLength { get; }

        /// <summary>
        /// Gets the radius at the start of this segment.
        /// </summary>
        public double StartRadius { get; }

        /// <summary>
        /// Gets the radius at the end of this segment.
        /// </summary>
        public double EndRadius { get; }

        /// <summary>
        /// Gets whether the arc segment rotation sense is the same as the preceding arc segment.
        /// </summary>
        public bool IsStartCCW { get; }


        /// <summary>
        /// Gets whether the arc segment rotation sense is the same as the following arc segment.
        /// </summary>
        public bool IsEndCCW { get; }

        /// <summary>
        /// Gets the curve type of this segment
        /// </summary>
        public HorizontalTransitionCurveType Type { get; }

        /// <summary>
        /// A new curve object is built on every call; only biquadratic parabola and clothoid types
        /// yield points, all others give the origin.
        /// </summary>
        public Vector2 GetPointAt(double distanceValue)
        {
            switch (this.Type)
            {
                case HorizontalTransitionCurveType.BiquadraticParabola:
                    // A biquadratic parabola is only evaluated when both rotation senses agree;
                    // otherwise the origin is returned.
                    if (this.IsStartCCW == this.IsEndCCW)
                    {
                        var biquadAlignment = new BiquadraticParabola(this.StartPoint, this.StartDirection, this.SegmentLength,
                            this.StartRadius, this.EndRadius, this.IsStartCCW);
                        return biquadAlignment.GetPointAt(distanceValue);
                    }

                    return Vector2.Zero;

                case HorizontalTransitionCurveType.ClothoidCurve:
                    // Same sense at both ends: one clothoid with the start sense covers the
                    // segment.
                    if (this.IsStartCCW == this.IsEndCCW)
                    {
                        var clothoid1 = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength, this.StartRadius, this.EndRadius,
                            this.IsStartCCW);
                        return clothoid1.GetPointAt(distanceValue);
                    }
                    else if (this.EndRadius == 0)
                    {
                        // With a zero end radius the start sense is used; with a zero start radius
                        // the end sense is used instead.
                        var clothoid1 = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength, this.StartRadius, this.EndRadius,
                            this.IsStartCCW);
                        return clothoid1.GetPointAt(distanceValue);
                    }
                    else if (this.StartRadius == 0)
                    {
                        var clothoid1 = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength, this.StartRadius, this.EndRadius,
                            this.IsEndCCW);
                        return clothoid1.GetPointAt(distanceValue);
                    }

                    // Opposite senses with both radii non-zero give no point.
                    return Vector2.Zero;

                case HorizontalTransitionCurveType.BlossCurve:
                case HorizontalTransitionCurveType.CosineCurve:
                case HorizontalTransitionCurveType.SineCurve:
                default:
                    return Vector2.Zero;
            }
        }

        /// <summary>
        /// Gets the x-axis direction at the specified distance along the curve segment.
        /// </summary>
        /// <param name="distanceFromSegmentStart">The distanceValue along the segment as computed from the start.
        /// </param>
        /// <returns>
        /// returns a clamped 2D unit vector.
        /// </returns>
        public UnitVector2 GetDirectionAt(double distanceFromSegmentStart)
        {
            // Right-hand side vector: the tangent rotated clockwise, matching the line segment's
            // convention.
            var tangent = this.GetTangentAt(distanceFromSegmentStart);
            return new UnitVector2(tangent.Y, -tangent.X);
        }

        /// <summary>
        /// Gets the y-axis direction at the specified distance along the curve segment.
        /// </summary>
        /// <param name="distanceFromSegmentStart">The distanceValue along the segment as computed from the start.
        /// </param>
        /// <returns>
        /// returns a clamped 2D unit vector.
        /// </returns>
        public UnitVector2 GetTangentAt(double distanceFromSegmentStart)
        {
            // The tangent always comes from a clothoid, whatever Type says, with the same sense
            // rules as GetPointAt.
            if (this.IsStartCCW == this.IsEndCCW)
            {
                var alignment = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength,
                    this.StartRadius, this.EndRadius, this.IsStartCCW);
                return alignment.GetTangentAt(distanceFromSegmentStart);
            }
            else if (this.EndRadius == 0)
            {
                var alignment = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength, this.StartRadius, this.EndRadius,
                    this.IsStartCCW);
                return alignment.GetTangentAt(distanceFromSegmentStart);
            }
            else if (this.StartRadius == 0)
            {
                var alignment = new Clothoid(this.StartPoint, this.StartDirection, this.SegmentLength, this.StartRadius, this.EndRadius,
                    this.IsEndCCW);
                return alignment.GetTangentAt(distanceFromSegmentStart);
            }

            // Unresolved sense combinations fall back to the +X unit vector.
            return UnitVector2.UnitX;
        }

        public AxisAlignedBox2 CalculateBoundingBox()
        {
            // Approximation - the segment is sampled at a fixed number of points along its length.
            var startPoint = this.GetPointAt(0);
            // Seeded from the start point so the box always contains it.
            var minAABB = startPoint;
            var maxAABB = startPoint;

            // 24 steps plus the start give 25 samples, e.g. length 120 samples every 5 units; the
            // box can miss bulges between samples.
            var searchCount = 24;

            for (var subdiv = 1; subdiv <= searchCount; subdiv++)
            {
                var fraction = (double) subdiv / searchCount;
                var searchDistance = this.SegmentLength * fraction;

                var searchPoint = this.GetPointAt(searchDistance);
                minAABB = Vector2.Min(minAABB, searchPoint);
                maxAABB = Vector2.Max(maxAABB, searchPoint);
            }

            return new AxisAlignedBox2(minAABB, maxAABB);
        }
    }
}
