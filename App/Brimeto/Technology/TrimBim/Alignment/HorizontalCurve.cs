using System.Collections.Generic;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A horizontal curve, made up of the horizontal segments of an alignment stationing (e.g. horizontal lines and arcs)
    /// </summary>
    [DebuggerDisplay("HorizontalCurve, Start {StartAlongDistance}, {Segments.Count} Segments")]
    public class HorizontalCurve
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="startAlongDistance">A start along distance for the curve along the alignment, e.g. when just part of an alignment is built.</param>
        /// <param name="segments">The horizontal segments making up the curve.</param>
        public HorizontalCurve(double startAlongDistance, IList<IHorizontalSegment> segments)
        {
            // The distance here is in alignment space, so every lookup below offsets from it
            // rather than from zero.
            this.StartAlongDistance = startAlongDistance;
            // Copies the list so later changes to the caller's list do not shift the segments; a
            // null list throws here.
            this.Segments = new List<IHorizontalSegment>(segments);
        }

        /// <summary>
        /// The alongdistance, in alignment space, at the start of this horizontal curve.
        /// </summary>
        public double StartAlongDistance { get; }

        /// <summary>
        /// Gets the point in lateral space at the given distance along the curve.
        /// </summary>
        /// <param name="distance">The distance along the horizontal curve</param>
        /// <param name="point">The output point.</param>
        /// <returns>True if the point was found.</returns>
        public bool TryGetPointAt(double distance, out Vector2 point)
        {
            var startDistance = this.StartAlongDistance;
            foreach (var segment in this.Segments)
            {
                // Both ends are inclusive, so a distance exactly on a shared boundary resolves to
                // the earlier segment.
                if (distance >= startDistance && distance <= (startDistance + segment.SegmentLength))
                {
                    // Segments take a distance local to their own start, e.g. start 100, segment
                    // lengths 30 and 50, distance 140 gives the second segment at 10.
                    point = segment.GetPointAt(distance - startDistance);
                    return true;
                }

                // Running sum of lengths; segments are assumed to follow each other with no gaps,
                // in list order.
                startDistance += segment.SegmentLength;
            }

            // Distances before the start or past the total length, and an empty list, report false
            // with a zero point.
            point = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Gets the 2d affine transform that defines a placement local coordinate system at a given distance along a horizontal curve.
        /// </summary>
        /// <param name="distance">The distance along the curve.</param>
        /// <param name="placement">The placement coordinate system</param>
        /// <returns>True if a placement matrix can be determined.</returns>
        public bool TryGetPlacementAt(double distance, out AffineTransform2 placement)
        {
            var startDistance = this.StartAlongDistance;
            foreach (var segment in this.Segments)
            {
                if (distance >= startDistance && distance <= (startDistance + segment.SegmentLength))
                {
                    var segmentDistance = distance - startDistance;

                    // Create a coordinate system, using direction, tangent and point.
                    var point = segment.GetPointAt(segmentDistance);
                    // The x axis is the tangent turned clockwise, so it points to the right of the
                    // direction of travel.
                    var xaxis = segment.GetDirectionAt(segmentDistance);
                    var yaxis = segment.GetTangentAt(segmentDistance);

                    // Builds the placement with unit scale from the right-hand axis, the travel
                    // tangent and the point.
                    placement = new AffineTransform2(xaxis, yaxis, point, 1d);
                    return true;
                }

                startDistance += segment.SegmentLength;
            }

            // Out-of-range distances give the identity placement and false.
            placement = AffineTransform2.Identity;
            return false;
        }


        /// <summary>
        /// Gets a list of horizontal segments and transitions that make up the curve
        /// </summary>
        public IList<IHorizontalSegment> Segments { get; }

        /// <summary>
        /// Calculate the total length of the horizontal curve
        /// </summary>
        /// <returns>The total length.</returns>
        public double CalculateTotalLength()
        {
            // A sum of segment lengths only; it ignores StartAlongDistance, so the end distance is
            // StartAlongDistance plus this value.
            double total = 0;

            foreach (var segment in this.Segments)
            {
                total += segment.SegmentLength;
            }

            return total;
        }

        /// <summary>
        /// Calculates the 2D bounding box for the horizontal curve.
        /// </summary>
        /// <returns>The bounding box.</returns>
        public AxisAlignedBox2 CalculateBoundingBox()
        {
            // An empty curve gives a degenerate box at the origin rather than throwing.
            if (this.Segments.Count == 0)
            {
                return new AxisAlignedBox2(Vector2.Zero, Vector2.Zero);
            }

            // Seeds the merge with the first box so the origin is never pulled into a non-empty
            // result.
            var boundingBox = this.Segments[0].CalculateBoundingBox();

            for (var i = 1; i < this.Segments.Count; i++)
            {
                var segment = this.Segments[i];
                var segmentBox = segment.CalculateBoundingBox();

                boundingBox = boundingBox.CreateMergedWith(segmentBox);
            }

            return boundingBox;
        }
    }
}
