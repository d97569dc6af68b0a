using System;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A circular arc within an alignment's horizontal stationing.
    /// </summary>
    [DebuggerDisplay("HorizontalCircularArcSegment, Length {SegmentLength}, Radius {Radius}")]
    public sealed class HorizontalCircularArcSegment : IHorizontalSegment
    {
        /// <param name="startTag">The horizontal alignment element tag of the PI that begins the segment.</param>
        /// <param name="endTag">The horizontal alignment element tag of the PI that ends the segment.</param>
        /// <param name="startPoint">The starting point of the arc.</param>
        /// <param name="startDirection">The heading at the start.</param>
        /// <param name="segmentLength">The arc length.</param>
        /// <param name="radius">The arc radius.</param>
        /// <param name="isCCW">True if the arc turns counter-clockwise (to the left).</param>
        public HorizontalCircularArcSegment(string startTag, string endTag, Vector2 startPoint, Angle startDirection, double segmentLength, double radius, bool isCCW)
        {
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartPoint = startPoint;
            this.StartDirection = startDirection;
            this.SegmentLength = segmentLength;
            this.Radius = radius;
            this.IsCCW = isCCW;
        }

        public string StartTag { get; }

        public string EndTag { get; }

        public Vector2 StartPoint { get; }

        public Angle StartDirection { get; }

        public double SegmentLength { get; }

        public double Radius { get; }

        public bool IsCCW { get; }

        private double Sense => this.IsCCW ? 1d : -1d;

        /// <summary>
        /// The centre lies one radius to the left of the start heading for a counter-clockwise arc, to the right otherwise.
        /// </summary>
        private Vector2 Center => this.StartPoint + new Vector2(-this.StartDirection.Sin, this.StartDirection.Cos) * (this.Sense * this.Radius);

        private double HeadingAt(double distanceValue)
        {
            var clamped = Math.Max(0, Math.Min(this.SegmentLength, distanceValue));
            return this.StartDirection.Radians + this.Sense * clamped / this.Radius;
        }

        public Vector2 GetPointAt(double distanceValue)
        {
            var heading = this.HeadingAt(distanceValue);
            return this.Center + new Vector2(Math.Sin(heading), -Math.Cos(heading)) * (this.Sense * this.Radius);
        }

        public UnitVector2 GetDirectionAt(double distanceFromSegmentStart)
        {
            var tangent = this.GetTangentAt(distanceFromSegmentStart);
            return new UnitVector2(tangent.Y, -tangent.X);
        }

        public UnitVector2 GetTangentAt(double distanceFromSegmentStart)
        {
            var heading = this.HeadingAt(distanceFromSegmentStart);
            return new UnitVector2(-Math.Sin(heading), Math.Cos(heading));
        }

        /// <summary>
        /// The box of the two end points, widened by each axis extreme of the circle that the arc passes.
        /// </summary>
        public AxisAlignedBox2 CalculateBoundingBox()
        {
            var start = this.GetPointAt(0);
            var end = this.GetPointAt(this.SegmentLength);
            var min = Vector2.Min(start, end);
            var max = Vector2.Max(start, end);
            var h0 = this.HeadingAt(0);
            var h1 = this.HeadingAt(this.SegmentLength);
            var from = Math.Min(h0, h1);
            var to = Math.Max(h0, h1);
            for (var k = Math.Ceiling(from / (Math.PI / 2)); k * Math.PI / 2 <= to; k++)
            {
                var heading = k * Math.PI / 2;
                var point = this.Center + new Vector2(Math.Sin(heading), -Math.Cos(heading)) * (this.Sense * this.Radius);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }

            return new AxisAlignedBox2(min, max);
        }
    }
}
