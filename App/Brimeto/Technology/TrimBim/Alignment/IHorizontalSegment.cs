using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A segment of an alignment's horizontal (plan) curve, measured by the distance from its own start.
    /// </summary>
    public interface IHorizontalSegment
    {
        /// <summary>
        /// Gets the length of this segment.
        /// </summary>
        double SegmentLength { get; }

        /// <summary>
        /// Gets the plan point at the given distance from the segment start (clamped to the segment).
        /// </summary>
        Vector2 GetPointAt(double distanceValue);

        /// <summary>
        /// Gets the direction of travel (placement X axis) at the given distance.
        /// </summary>
        UnitVector2 GetDirectionAt(double distanceFromSegmentStart);

        /// <summary>
        /// Gets the direction of travel turned a quarter turn counter-clockwise (placement Y axis) at the given distance.
        /// </summary>
        UnitVector2 GetTangentAt(double distanceFromSegmentStart);

        /// <summary>
        /// Gets the plan bounding box of the segment.
        /// </summary>
        AxisAlignedBox2 CalculateBoundingBox();
    }
}
