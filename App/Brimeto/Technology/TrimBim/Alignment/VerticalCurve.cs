using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A vertical curve, made up from vertical segments pf an alignment's vertical stationing (e.g. lines and arcs)
    /// </summary>
    [DebuggerDisplay("VerticalCurve, {Segments.Count} Segments")]
    public class VerticalCurve
    {


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="segments">The vertical curve segments making up this curve</param>
        public VerticalCurve(IList<IVerticalSegment> segments)
        {
            // Copies the input list; segments carry their own absolute start distances, so order
            // does not affect lookups.
            this.Segments = new List<IVerticalSegment>(segments);

        }

        /// <summary>
        /// Gets a list of vertial segments that make up the curve
        /// </summary>
        public IList<IVerticalSegment> Segments { get; }

        /// <summary>
        /// Gets the height at the given horizontal distance along the parent curve.
        /// </summary>
        /// <param name="distance">The distance along the parent <see cref="IVerticalSegment"/>.</param>
        /// <param name="heightValue">The output height value.</param>
        /// <returns>True if the height was found.</returns>
        public bool TryCalculateAtDistance(double distance, out double heightValue)
        {
            foreach (var segment in this.Segments)
            {
                // Inclusive ends, so on a shared boundary the first matching segment in list order
                // wins.
                if (distance >= segment.StartDistAlong && distance <= segment.StartDistAlong + segment.HorizontalLength)
                {
                    // Segments take the whole-alignment distance and subtract their own start.
                    heightValue = segment.CalculateAtDistance(distance);
                    return true;
                }
            }

            // A distance outside every segment reports false with height 0.
            heightValue = 0;
            return false;
        }

        /// <summary>
        /// Gets the rate of vertical change (gradient) at the given horizontal distance along the parent curve.
        /// </summary>
        /// <param name="distance">The distance along the parent <see cref="IVerticalSegment"/>.</param>
        /// <param name="gradient">The gradient.</param>
        /// <returns>True if the gradient was found.</returns>
        public bool TryGetGradientAt(double distance, out UnitVector2 gradient)
        {
            foreach (var segment in this.Segments)
            {
                if (distance >= segment.StartDistAlong && distance <= segment.StartDistAlong + segment.HorizontalLength)
                {
                    gradient = segment.GetGradientAt(distance);
                    return true;
                }
            }

            gradient = UnitVector2.UnitX;
            return false;
        }

        public Tuple<double, double> CalculateHeightRange()
        {
            // An empty curve gives a range of (0, 0).
            if (this.Segments.Count == 0)
                return new Tuple<double, double>(0, 0);

            // Seeded from the first segment so the 0,0 default never leaks into a non-empty range.
            var bounds = this.Segments[0].CalculateHeightRange();

            for (var i = 1; i < this.Segments.Count; i++)
            {
                var segment = this.Segments[i];
                var segmentBounds = segment.CalculateHeightRange();

                var minHeight = Math.Min(bounds.Item1, segmentBounds.Item1);
                var maxHeight = Math.Max(bounds.Item2, segmentBounds.Item2);
                bounds = new Tuple<double, double>(minHeight, maxHeight);
            }

            return bounds;
        }
    }
}
