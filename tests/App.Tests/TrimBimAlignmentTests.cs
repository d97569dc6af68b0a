/*
 * Builds a road alignment and checks points, a placement, the bounding box and the tessellation
 * along it. The horizontal curve runs a line, a circular arc, a clothoid and a biquadratic
 * parabola, and the vertical profile runs a line, a circular arc and a parabola. Each distance
 * passed to TryGetPointAt is a running sum of segment lengths, so each expected point is traced
 * from where its segment starts.
 */
using System;
using System.Collections.Generic;
using Brimeto.Technology.TrimBim.Alignment;
using Tekla.Common.Geometry;
using Xunit;

namespace App.Tests
{
    public class TrimBimAlignmentTests
    {
        [Fact]
        public void AlignmentCurveGivesPointPlacementAndBoxAlongTheDistance()
        {
            // Arc length of a quarter turn: π / 2 × 10 = 5π, about 15.708.
            var quarter = Math.PI * 5; // a quarter turn on radius 10
            var horizontal = new HorizontalCurve(0, new List<IHorizontalSegment>
            {
                new HorizontalLineSegment("", "", new Vector2(0, 0), Angle.Zero, 10),
                new HorizontalCircularArcSegment("", "", new Vector2(10, 0), Angle.Zero, quarter, 10, true),
                // From straight (radius 0) to radius 10 over 20: the heading turns by 20 / (2 * 10) = 1 rad.
                new HorizontalTransitionArcSegment("", "", new Vector2(20, 10), Angle.FromDegrees(90), 20, 0, 10, true, true, HorizontalTransitionCurveType.ClothoidCurve),
                // Equal end radii: the parabola is the quarter circle.
                new HorizontalTransitionArcSegment("", "", new Vector2(0, 50), Angle.Zero, quarter, 10, 10, true, true, HorizontalTransitionCurveType.BiquadraticParabola),
            });
            var vertical = new VerticalCurve(new List<IVerticalSegment>
            {
                new VerticalLineSegment("", "", 0, 10, 100, 0.02),
                new VerticalCircularArcSegment("", "", 10, 30, 100.2, 0.02, 1000, true),
                new VerticalParabolicArcSegment("", "", 40, 22, 99, -0.1, 100, false),
            });
            var curve = new AlignmentCurve("Road", horizontal, vertical);
            var length = horizontal.CalculateTotalLength();

            Assert.True(curve.TryGetPointAt(5, out var onLine));
            // Five along the line from (0, 0): z = 100 + 0.02 × 5 = 100.1.
            Assert.Equal(new Vector3(5, 0, 100.1), onLine);
            Assert.True(curve.TryGetPointAt(10 + quarter, out var arcEnd));
            // Only X and Y are compared, because the expected point borrows its Z from the result.
            Assert.True(arcEnd.DistanceTo(new Vector3(20, 10, arcEnd.Z)) < 1e-9);
            // Fresnel series for the clothoid: (20 * 0.904524, 20 * 0.310268), turned to the start heading of 90 degrees.
            Assert.True(curve.TryGetPointAt(10 + quarter + 20, out var clothoidEnd));
            // A start heading of 90 degrees turns a local (a, b) into (-b, a), so (18.090485,
            // 6.205367) lands at (20 - 6.205367, 10 + 18.090485).
            Assert.True(Math.Abs(clothoidEnd.X - (20 - 6.205367)) < 1e-3 && Math.Abs(clothoidEnd.Y - (10 + 18.090485)) < 1e-3);
            Assert.True(curve.TryGetPointAt(length, out var end));
            // The last segment starts at (0, 50) with heading 0 and turns a quarter circle of
            // radius 10, so it ends at (10, 60).
            Assert.True(Math.Abs(end.X - 10) < 1e-6 && Math.Abs(end.Y - 60) < 1e-6);
            // The parabola starts at distance 40, so 50 lies 10 into it: 99 - 0.1 × 10 + 10² / (2
            // × 100) = 98.5. Here the grade reaches zero, which is the low point the box expects.
            Assert.Equal(99 - 1 + 0.5, vertical.Segments[2].CalculateAtDistance(50), 9);
            // A distance past the total length gives no point.
            Assert.False(curve.TryGetPointAt(length + 1, out _));

            // Halfway along the arc the turn is 45 degrees. Turning left from (10, 0) with radius
            // 10 puts the centre at (10, 10), so the point is (10 + 10√0.5, 10 - 10√0.5) and the
            // tangent is (√0.5, √0.5).
            Assert.True(curve.TryGetPlacementAt(10 + quarter / 2, out var placement));
            Assert.True(placement.AxisX.Dot(new Vector3(Math.Sqrt(0.5), Math.Sqrt(0.5), 0)) > 1 - 1e-9);
            Assert.True(placement.Origin.DistanceTo(new Vector3(10 + 10 * Math.Sqrt(0.5), 10 - 10 * Math.Sqrt(0.5), placement.Origin.Z)) < 1e-9);

            // The convex arc peaks at 100.2 + R (1 - 1 / sqrt(1 + g^2)); the concave parabola bottoms out at 98.5.
            var box = curve.CalculateBoundingBox();
            Assert.True(box.Min.DistanceTo(new Vector3(0, 0, 98.5)) < 1e-6);
            // The convex arc's grade reaches zero about 1000 × 0.02 = 20 into its 30 of length, so
            // the peak lies inside the segment, at about 100.39994. X peaks at 20 at the arc end,
            // and Y at 60 at the curve's end.
            Assert.True(box.Max.DistanceTo(new Vector3(20, 60, 100.2 + 1000 * (1 - 1 / Math.Sqrt(1 + 0.02 * 0.02)))) < 1e-6);

            var tessellator = new AlignmentTessellator(0.01);
            tessellator.Build(curve);
            // The last tessellated segment must end exactly on the point TryGetPointAt gives at
            // the total length, not merely near it.
            Assert.Equal(end, tessellator.LineSegments[tessellator.LineSegments.Count - 1].EndPosition);
        }
    }
}
