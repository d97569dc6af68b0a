using System;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A vertical segment that follows a parabola
    /// </summary>
    [DebuggerDisplay("VerticalParabolicArcSegment, Start {StartDistAlong}, Length {HorizontalLength}")]
    public sealed class VerticalParabolicArcSegment : IVerticalSegment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startTag">The vertical alignment element tag of the PVI that begins this segment</param>
        /// <param name="endTag">The vertical alignment element tag of the PVI that ends this segment</param>
        /// <param name="startDistAlong">The start distance along the parent alignment.</param>
        /// <param name="horizontalLength">The horizontal length of this segment.</param>
        /// <param name="startHeight">The start height.</param>
        /// <param name="startGradient">The start gradient as a unit vector.</param>
        /// <param name="parabolaConstant">The curve constant.</param>
        /// <param name="isConvex">If true, this curve is convex.</param>
        public VerticalParabolicArcSegment(string startTag, string endTag, double startDistAlong, double horizontalLength, 
            double startHeight, double startGradient, double parabolaConstant, bool isConvex)
        {
            // Values are stored unchecked; a zero ParabolaConstant makes the height computation
            // divide by zero.
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartDistAlong = startDistAlong;
            this.HorizontalLength = horizontalLength;
            this.StartHeight = startHeight;
            this.StartDistAlong = startDistAlong;
            this.StartGradient = startGradient;
            this.ParabolaConstant = parabolaConstant;
            this.IsConvex = isConvex;
        }

        /// <summary>
        /// Gets the vertical alignment element tag of the PVI that begins this segment
        /// </summary>
        public string StartTag { get; }

        /// <summary>
        /// Gets the vertical alignment element tag of the PVI that ends this segment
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
        /// Gets the parameter "A" quadratic constant for the parabola
        /// </summary>
        public double ParabolaConstant { get; }


        /// <summary>
        /// Gets whether this parabola is convex.
        /// </summary>
        public bool IsConvex { get; }

        /// <summary>
        /// Gets the height at the specified distance along this segment.
        /// </summary>
        /// <param name="distanceAlong">The distance along the entire alignment.</param>
        /// <returns>The height.</returns>
        public double CalculateAtDistance(double distanceAlong)
        {
            // Convex is opposite direction of Concave curves
            var a = !IsConvex ? ParabolaConstant : -ParabolaConstant;

            // Slope changes linearly as x/a, so height is x times the mean of start and end
            // slopes.
            var initialHeight = this.StartHeight;
            var initalGradient = this.StartGradient;

            var distanceValue = distanceAlong - this.StartDistAlong;
            var clampedX = this.ClampDistance(distanceValue);
            // Slope after x, e.g. a 200, start gradient -0.01, x 100 gives 0.49.
            var gradientAtX = ((clampedX / a) + initalGradient);
            // Trapezoid of slopes: 100·(0.49-0.01)/2 = 24 above the start height in that example.
            var heightAtX = (clampedX * (gradientAtX + initalGradient) / 2.0d) + initialHeight;
            return heightAtX;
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


        private double ClampDistance(double distanceValue)
        {
            if (distanceValue < 0)
                return 0;
            if (distanceValue > this.HorizontalLength)
                return this.HorizontalLength;
            return distanceValue;
        }

        public Tuple<double, double> CalculateHeightRange()
        {
            // Uses the same sign rule as CalculateAtDistance so the turning point matches the
            // evaluated curve.
            var a = !IsConvex ? ParabolaConstant : -ParabolaConstant;
            var initalGradient = this.StartGradient;

            // The two end heights bound the curve unless its turning point lies inside.
            var lowerBound = this.CalculateAtDistance(this.StartDistAlong);
            var upperBound = this.CalculateAtDistance(this.StartDistAlong + this.HorizontalLength);
            var minY = Math.Min(lowerBound, upperBound);
            var maxY = Math.Max(lowerBound, upperBound);

            // Turnover point
            var maxRange = -initalGradient * a;

            // Only a turning point strictly inside the segment can exceed the end heights.
            if (maxRange > 0 && maxRange < this.HorizontalLength)
            {
                var maxHeight = this.CalculateAtDistance(this.StartDistAlong + maxRange);
                minY = Math.Min(minY, maxHeight);
                maxY = Math.Max(maxY, maxHeight);
            }

            return new Tuple<double, double>(minY, maxY);
        }
    }
}
