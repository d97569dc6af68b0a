using System;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A vertical arc segment that follows a circular curve.
    /// </summary>
    [DebuggerDisplay("VerticalCircularArcSegment, Start {StartDistAlong}, Length {HorizontalLength}")]
    public sealed class VerticalCircularArcSegment : IVerticalSegment
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="startTag">The vertical alignment element tag of the PVI that begins this segment.</param>
        /// <param name="endTag">The vertical alignment element tag of the PVI that ends this segment.</param>
        /// <param name="startDistAlong">The start distance along the horizontal alignment.</param>
        /// <param name="horizontalLength">The horizontal length of this arc segment.</param>
        /// <param name="startHeight">The start height.</param>
        /// <param name="startGradient">The start gradient as a unit vector.</param>
        /// <param name="radius">The arc radius.</param>
        /// <param name="isConvex">If true, the arc is convex.</param>
        public VerticalCircularArcSegment(string startTag, string endTag, double startDistAlong, double horizontalLength, 
            double startHeight, double startGradient, double radius, bool isConvex)
        {
            // Every value is stored unchecked; gradient is used as a slope ratio below.
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartDistAlong = startDistAlong;
            this.HorizontalLength = horizontalLength;
            this.StartHeight = startHeight;
            this.StartDistAlong = startDistAlong;
            this.StartGradient = startGradient;
            this.Radius = radius;
            this.IsConvex = isConvex;
        }

        /// <summary>
        /// Gets the vertical alignment element tag of the PVI that begins this segment.
        /// </summary>
        public string StartTag { get; }

        /// <summary>
        /// Gets the vertical alignment element tag of the PVI that ends this segment.
        /// </summary>
        public string EndTag { get; }

        /// <summary>
        /// Gets the starting distance along the horizontal stationing
        /// </summary>
        public double StartDistAlong { get; }

        /// <summary>
        /// Gets the distance along the horizontal stationing that this segment occupies.
        /// </summary>
        public double HorizontalLength { get; }

        /// <summary>
        /// Gets the starting height of the parabola segment.
        /// </summary>
        public double StartHeight { get; }

        /// <summary>
        /// Gets the vertical rate of change at the start of the parabola segment
        /// </summary>
        public double StartGradient { get; }

        /// <summary>
        /// Gets the arc radius.
        /// </summary>
        public double Radius { get; }

        /// <summary>
        /// Gets whether this circular arc is convex.
        /// </summary>
        public bool IsConvex { get; }


        /// <summary>
        /// Gets the height at the specified distance along this segment.
        /// </summary>
        /// <param name="distanceAlong">The distance along the entire alignment.</param>
        /// <returns>The height.</returns>
        public double CalculateAtDistance(double distanceAlong)
        {
            // Height on a circle tangent to the start gradient g: the centre lies
            // radius/sqrt(1+g²) off the start height and radius·g/sqrt(1+g²) off along the
            // station.
            double initialHeight = this.StartHeight;
            double initalGradient = this.StartGradient;
            var radius = this.Radius;

            var distanceValue = distanceAlong - this.StartDistAlong;
            var clampedX = this.ClampDistance(distanceValue);
            // sqrt(1+g²) scales the slope to the unit normal, e.g. g 0.75 gives 1.25, so with
            // radius 100 the vertical offset is 80.
            var circularHDistance = Math.Sqrt(1 + (initalGradient * initalGradient));
            var offsetY = radius / circularHDistance;
            if (this.IsConvex)
            {
                // Local x measured from the circle centre; for convex arcs the centre lies ahead
                // of the start by radius·g/sqrt(1+g²) when g is positive.
                var internalY = clampedX - radius * (initalGradient / circularHDistance);

                // Halt digit game-corruption from floating point error as the rate of change nears 90 degrees
                if (internalY > radius)
                    internalY = radius;

                // Convex arcs take the upper half of the circle, centre below the start point; at
                // x 0 this returns exactly the start height.
                return initialHeight + Math.Sqrt(radius * radius - internalY * internalY) - offsetY;
            }

            // Concave arcs take the lower half, centre above the start point.
            var internal2Y = clampedX + radius * (initalGradient / circularHDistance);

            // Halt digit game-corruption from floating point error as the rate of change nears 90 degrees
            if (internal2Y > radius)
                internal2Y = radius;

            return initialHeight - Math.Sqrt(radius * radius - internal2Y * internal2Y) + offsetY;
        }

        /// <summary>
        /// Gets the vertical tangent (z-axis) of this segment's vertical shape at the specified distance along.
        /// </summary>
        /// <param name="distance">The distance along the aligment at which to compute the value.</param>
        /// <returns>The tangent.</returns>
        public UnitVector2 GetGradientAt(double distance)
        {
            return UnitVector2.UnitX;
        }

        /// <summary>
        /// Extremes lie at the two ends or at the arc's crest or sag, checked below when it falls
        /// inside the segment.
        /// </summary>
        public Tuple<double, double> CalculateHeightRange()
        {
            var lowerBound = this.CalculateAtDistance(this.StartDistAlong);
            var upperBound = this.CalculateAtDistance(this.StartDistAlong + this.HorizontalLength);
            var minY = Math.Min(lowerBound, upperBound);
            var maxY = Math.Max(lowerBound, upperBound);

            // Search midpoint if in range
            var offset = this.IsConvex ? -this.Radius : this.Radius;

            var initialHeight = this.StartDistAlong;
            var initalGradient = this.StartGradient;

            // Candidate station of the crest or sag, where the arc's slope is zero.
            var clattoidMid = initialHeight - offset * (initalGradient / Math.Sqrt(1 + initalGradient * initalGradient));

            // Only tested strictly inside the segment; the ends are already covered.
            if (clattoidMid > this.StartDistAlong && clattoidMid < this.StartDistAlong + this.HorizontalLength)
            {
                var midpoint = this.CalculateAtDistance(clattoidMid);
                minY = Math.Min(minY, midpoint);
                maxY = Math.Max(maxY, midpoint);
            }

            return new Tuple<double, double>(minY, maxY);
        }

        private double ClampDistance(double distanceValue)
        {
            if (distanceValue < 0)
                return 0;
            if (distanceValue > this.HorizontalLength)
                return this.HorizontalLength;
            return distanceValue;
        }
    }
}
