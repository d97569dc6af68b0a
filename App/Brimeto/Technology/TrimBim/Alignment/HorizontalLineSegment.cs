using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A straight horizontal line segment within an alignment's horizontal stationing
    /// </summary>
    [DebuggerDisplay("HorizontalLineSegment, Length {SegmentLength}")]
    public sealed class HorizontalLineSegment : IHorizontalSegment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startTag">The horizontal alignment element tag of the PI that begins the segment.</param>
        /// <param name="endTag">The horizontal alignment element tag of the PI that ends the segment.</param>
        /// <param name="startPoint">The starting point of the line segment.</param>
        /// <param name="startDirection">The starting direction.</param>
        /// <param name="segmentLength">The segment length.</param>
        public HorizontalLineSegment(string startTag, string endTag, Vector2 startPoint, Angle startDirection, double segmentLength)
        {
            // Values are stored as given; the length is not checked, and a negative length makes
            // the clamp return it for any positive distance.
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartPoint = startPoint;
            this.StartDirection = startDirection;
            this.SegmentLength = segmentLength;
        }


        /// <summary>
        /// Gets the horizontal alignment element tag of the PI that begins the segment.
        /// </summary>
        public string StartTag { get; }

        /// <summary>
        /// Gets the horizontal alignment element tag of the PI that ends the segment (NOT the ceneter)
        /// </summary>
        public string EndTag { get; }

        /// <summary>
        /// Gets the starting point of the line segment.
        /// </summary>
        public Vector2 StartPoint { get; }

        /// <summary>
        /// Gets the starting direction.
        /// </summary>
        public Angle StartDirection { get; }

        /// <summary>
        /// Gets the length of this segment
        /// </summary>
        public double SegmentLength { get; }


        /// <summary>
        /// Gets the point at the specified distance along the segment
        /// </summary>
        /// <param name="distanceValue">The distanceValue along the segment as computed using 0.
        /// </param>
        /// <returns>
        /// returns a clamped 2D point.
        /// </returns>
        public Vector2 GetPointAt(double distanceValue)
        {
            var clampedDistanceValue = this.ClampDistance(distanceValue);
            // A straight step from the start point along the heading, e.g. heading 90 degrees and
            // distance 5 moves 5 units along +Y.
            return this.StartPoint + new Vector2(clampedDistanceValue * this.StartDirection.Cos, clampedDistanceValue * this.StartDirection.Sin);
        }

        /// <summary>
        /// Gets the 2D direction vector (boundary surface X axis) at the specified distanceValue along the segment
        /// </summary>
        /// <param name="distanceFromSegmentStart">The distanceValue along the segment as computed from the start.
        /// </param>
        /// <returns>
        /// returns a clamped 2D unit vector.
        /// </returns>
        public UnitVector2 GetDirectionAt(double distanceFromSegmentStart)
        {
            var tangent = this.GetTangentAt(distanceFromSegmentStart);
            // Rotates the tangent clockwise by a quarter turn, (x, y) to (y, -x), giving the
            // right-hand side vector.
            return new UnitVector2(tangent.Y, -tangent.X);
        }

        /// <summary>
        /// Gets the 2D tangent vector (boundary surface Y axis) at the specified distanceValue along the segment.
        /// </summary>
        /// <param name="distanceFromSegmentStart">The distanceValue along the segment as computed from the start.
        /// </param>
        /// <returns>
        /// returns a clamped 2D unit vector.
        /// </returns>
        public UnitVector2 GetTangentAt(double distanceFromSegmentStart)
        {
            // Built from the heading turned a quarter turn counter-clockwise, (-sin, cos);
            // distance is unused because a line keeps one heading.
            var normal = new Vector2(-this.StartDirection.Sin, this.StartDirection.Cos);
            return normal.GetNormalized();
        }

        /// <summary>
        /// Exact for a line: its extent is the box spanned by the two end points.
        /// </summary>
        public AxisAlignedBox2 CalculateBoundingBox()
        {
            var startPoint = this.GetPointAt(0);
            var endPoint = this.GetPointAt(this.SegmentLength);
            var minAABB = Vector2.Min(startPoint, endPoint);
            var maxAABB = Vector2.Max(startPoint, endPoint);
            return new AxisAlignedBox2(minAABB, maxAABB);
        }

        /// <summary>
        /// Limits the distance to 0..SegmentLength, so queries past either end return the end
        /// point.
        /// </summary>
        private double ClampDistance(double distanceValue)
        {
            if (distanceValue < 0)
                return 0;
            if (distanceValue > this.SegmentLength)
                return this.SegmentLength;
            return distanceValue;
        }


    }
}
