using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Alignment
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Pairs a plan curve with a height profile, both measured by the same distance along the
    /// alignment.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("AlignmentCurve '{Name}', {HorizontalCurve.Segments.Count} horizontal segments, {VerticalCurve.Segments.Count} vertical segments")]
    public class AlignmentCurve
    {
        public AlignmentCurve(string name, HorizontalCurve horizontalCurve, VerticalCurve verticalCurve)
        {
            Name = name;
            HorizontalCurve = horizontalCurve;
            VerticalCurve = verticalCurve;
        }

        public string Name { get; }

        public HorizontalCurve HorizontalCurve { get; }

        public VerticalCurve VerticalCurve { get; }

        /// <summary>
        /// Gets point at given distance.
        /// Assumes that zero distance corresponds to curve starting point.
        /// Returned success flag also says if the distance is valid curve location or not.
        /// </summary>
        /// <param name="distance"> distance from the curve starting point.</param>
        /// <param name="point"> calculated point with z coordinate.</param>
        /// <returns> <see cref="true"/> if the returned point is valid curve location, <see cref="false"/> otherwise</returns>
        public bool TryGetPointAt(double distance, out Tekla.Common.Geometry.Vector3 point)
        {
            // A distance is valid only if both the plan curve and the profile cover it.
            if (!HorizontalCurve.TryGetPointAt(distance, out Vector2 horizontalPoint)
                || !VerticalCurve.TryCalculateAtDistance(distance, out double z))
            {
                // On failure the out values are still defined, but callers must rely on the return
                // flag.
                point = Vector3.Zero;
                return false;
            }

            point = new Vector3(horizontalPoint.X, horizontalPoint.Y, z);
            return true;
        }

        /// <summary>
        /// Gets placement at given distance.
        /// Assumes that zero distance corresponds to curve starting point.
        /// Returned success flag also says if the distance is valid curve location or not.
        /// </summary>
        /// <param name="distance"> distance from the curve starting point.</param>
        /// <param name="placement"> calculated placement at the given distance. Normal to the curve surface + plan tangent + point with z coordinate</param>
        /// <returns> <see cref="true"/> if the returned point is valid curve location, <see cref="false"/> otherwise</returns>
        public bool TryGetPlacementAt(double distance, out AffineTransform3 placement)
        {
            // Validates the distance and gives the origin before any axes are built.
            if (!TryGetPointAt(distance, out Vector3 point))
            {
                placement = AffineTransform3.Identity;
                return false;
            }

            if (!HorizontalCurve.TryGetPlacementAt(distance, out AffineTransform2 horPlacement)
                || !VerticalCurve.TryGetGradientAt(distance, out UnitVector2 slopeDir))
            {
                placement = AffineTransform3.Identity;
                return false;
            }

            var planTangent = new UnitVector3(horPlacement.AxisX.X, horPlacement.AxisX.Y, 0);
            var planNormal = new UnitVector3(horPlacement.AxisY.X, horPlacement.AxisY.Y, 0);
            // The profile gradient lies in the XZ plane of a local frame: X runs along the
            // alignment, Z points up. A flat grade (1, 0) gives tangent (1, 0, 0) and normal (0,
            // 0, 1).
            var slopeTangent = new UnitVector3(slopeDir.X, 0, slopeDir.Y);
            // Rotating the tangent by 90 degrees within XZ gives the surface normal, which tilts
            // back as the grade rises.
            var slopeNormal = new UnitVector3(-slopeDir.Y, 0, slopeDir.X);

            // Placement in vertical alignment plane
            var slopePlacement = new AffineTransform3(slopeTangent, UnitVector3.UnitY, slopeNormal, Vector3.Zero);

            // Turns the local profile frame so that its X axis follows the plan tangent.
            var rotation = new AffineTransform3(planTangent, planNormal, UnitVector3.UnitZ, Vector3.Zero);

            // rotate plane of the slope
            var combined = Transform3Factory.Combine(slopePlacement, rotation);

            // Only the axes come from the combined transform; the origin is replaced with the 3D
            // curve point.
            placement = new AffineTransform3(combined.AxisX, combined.AxisY, combined.AxisZ, point);
            return true;
        }

        /// <summary>
        /// Calculates bounding box.
        /// </summary>
        /// <returns> Curve bounding box</returns>
        public AxisAlignedBox3 CalculateBoundingBox()
        {
            // The plan extents and the height range are found separately, then merged into one
            // box; Item1 is used as the minimum and Item2 as the maximum.
            var horizontalBox = HorizontalCurve.CalculateBoundingBox();
            var heightRange = VerticalCurve.CalculateHeightRange();

            return new AxisAlignedBox3(new Vector3(horizontalBox.MinX, horizontalBox.MinY, heightRange.Item1),
                new Vector3(horizontalBox.MaxX, horizontalBox.MaxY, heightRange.Item2));
        }
    }
}
