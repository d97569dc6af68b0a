using System;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A segment of an alignment's vertical (height) profile, placed by its start distance along the alignment.
    /// </summary>
    public interface IVerticalSegment
    {
        /// <summary>
        /// Gets the starting distance along the horizontal stationing.
        /// </summary>
        double StartDistAlong { get; }

        /// <summary>
        /// Gets the distance along the horizontal stationing that this segment occupies.
        /// </summary>
        double HorizontalLength { get; }

        /// <summary>
        /// Gets the height at the given distance along the entire alignment.
        /// </summary>
        double CalculateAtDistance(double distanceAlong);

        /// <summary>
        /// Gets the profile gradient direction (along, up) at the given distance along the alignment.
        /// </summary>
        UnitVector2 GetGradientAt(double distance);

        /// <summary>
        /// Gets the lowest (Item1) and highest (Item2) height of the segment.
        /// </summary>
        Tuple<double, double> CalculateHeightRange();
    }
}
