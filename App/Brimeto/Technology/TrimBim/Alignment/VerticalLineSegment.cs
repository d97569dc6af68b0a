using System;
using System.Diagnostics;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// A vertical segment that has a straight gradient.
    /// </summary>
    [DebuggerDisplay("VerticalLineSegment, Start {StartDistAlong}, Length {HorizontalLength}")]
    public sealed class VerticalLineSegment : IVerticalSegment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startTag">The vertical alignment element tag of the PVI that begins this segment</param>
        /// <param name="endTag">The vertical alignment element tag of the PVI that ends this segment</param>
        /// <param name="startDistAlong">The start distance.</param>
        /// <param name="horizontalLength">The horizontal length of this segment.</param>
        /// <param name="startHeight">The start height.</param>
        /// <param name="startGradient">The start gradient as a unit vector.</param>
        public VerticalLineSegment(string startTag, string endTag, double startDistAlong, double horizontalLength, 
            double startHeight, double startGradient)
        {
            // Values are stored unchecked; the gradient is used as rise per unit of horizontal
            // distance.
            this.StartTag = startTag;
            this.EndTag = endTag;
            this.StartDistAlong = startDistAlong;
            this.HorizontalLength = horizontalLength;
            this.StartHeight = startHeight;
            this.StartDistAlong = startDistAlong;
            this.StartGradient = startGradient;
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
        /// Gets the starting height of the line segment.
        /// </summary>
        public double StartHeight { get; }

        /// <summary>
        /// Gets the vertical rate of change at the start of the parabola segment
        /// </summary>
        public double StartGradient { get; }


        /// <summary>
        /// Gets the height at the specified distance along this segment.
        /// </summary>
        /// <param name="distanceAlong">The distance along the entire alignment.</param>
        /// <returns>The height.</returns>
        public double CalculateAtDistance(double distanceAlong)
        {
            // Input is a whole-alignment distance; it is made local and clamped, so beyond the
            // ends the height stays at the end values.
            var distanceValue = distanceAlong - this.StartDistAlong;
            var clampedX = this.ClampDistance(distanceValue);
            // Straight grade, e.g. height 10, gradient 0.02, 50 along gives 11.
            return this.StartHeight + this.StartGradient * clampedX;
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

        /// <summary>
        /// A straight grade is monotonic, so the two end heights bound it.
        /// </summary>
        public Tuple<double, double> CalculateHeightRange()
        {
            var lowerBound = this.CalculateAtDistance(this.StartDistAlong);
            var upperBound = this.CalculateAtDistance(this.StartDistAlong + this.HorizontalLength);

            var minY = Math.Min(lowerBound, upperBound);
            var maxY = Math.Max(lowerBound, upperBound);

            return new Tuple<double, double>(minY, maxY);
        }
    }
}
