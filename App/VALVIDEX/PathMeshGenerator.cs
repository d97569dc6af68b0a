/*
 * Builds a flat ribbon mesh along a path's points and can also collect arrow positions and
 * directions. Generate copies the points into a pooled list, and SanitizePositions removes
 * near-duplicates, reverses, closes, subdivides and adds end handles. Each interior point then
 * becomes a left/right vertex pair from CalculateEdgeIntersections, with quads joining consecutive
 * pairs. When a screen-space width is given, the widths and the dedupe thresholds scale with the
 * camera's distance in the transform's local space.
 */
#nullable enable
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VALVIDEX.Controller;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace VALVIDEX
{
    public static class PathMeshGenerator
    {
        public const int CurveSampleCount = 32;

        /// <summary>
        /// Every call shares this one builder, and Generate clears it before adding vertices, so
        /// its contents only belong to the most recent call.
        /// </summary>
        private static readonly MeshBuilder MeshBuilder = new MeshBuilder(2048, 6144);
        /// <summary>
        /// This is about 0.985. Corners whose direction dot product exceeds it in either sign,
        /// meaning within 10 degrees of parallel or anti-parallel, skip the edge-line intersection.
        /// </summary>
        private static readonly float MinEdgeIntersectionDot = Mathf.Cos(10 * Mathf.Deg2Rad);

        /// <summary>
        /// Returns null for fewer than two points, for a non-positive width, or when the points
        /// collapse during sanitizing. arrowDirections must be non-null whenever arrowPositions is,
        /// because both are filled in step.
        /// </summary>
        public static Mesh? Generate(PathData path, Transform transform, List<Vector3>? arrowPositions, List<Vector3>? arrowDirections, float screenSpaceWidth, bool dampenCurve, Gradient? gradient = null)
        {
            if (path.Positions.Count <= 1 || path.Width <= 0f) return null;

            var positions = ObjectPool.AcquireList<Vector3>();
            positions.AddRange(path.Positions);

            // If we're using VR then we will have a screen space width, in which case we need to calculate the camera local position
            var isScreenSpaceWidth = screenSpaceWidth > 0f;
            // Camera.main must exist in screen-space mode. Its position is moved into the
            // transform's local space because path positions are local.
            var localCameraPosition = isScreenSpaceWidth ? transform.InverseTransformPoint(Camera.main.transform.position) : default;

            var sanitized = SanitizePositions(positions, isScreenSpaceWidth ? screenSpaceWidth : path.Width, path.IsReversed, path.IsClosed, path.IsCurved, dampenCurve, isScreenSpaceWidth, localCameraPosition);

            if (!sanitized)
            {
                ObjectPool.Release(positions);
                return null;
            }

            MeshBuilder.Clear(MeshTopology.Triangles);
            MeshBuilder.HasColors = gradient != null;

            // After sanitizing, the first and last entries are end handles, so the loop visits
            // only the real points 1..Count-2, and each one yields one vertex pair. Example:
            // points A,B,C become H,A,B,C,H', which gives 3 pairs and 2 quads.
            var previous = positions[0];
            var current = positions[1];
            for (var ii = 1; ii < positions.Count - 1; ii++)
            {
                var next = positions[ii + 1];

                // The last visited point has no following pair, so it emits no quad. The six
                // indices form two triangles over this pair (index, index+1) and the next pair
                // (index+2, index+3).
                if (ii < positions.Count - 2)
                {
                    var index = MeshBuilder.Vertices.Count;
                    MeshBuilder.Indices.Add(index);
                    MeshBuilder.Indices.Add(index + 1);
                    MeshBuilder.Indices.Add(index + 2);
                    MeshBuilder.Indices.Add(index + 1);
                    MeshBuilder.Indices.Add(index + 3);
                    MeshBuilder.Indices.Add(index + 2);

                    if (arrowPositions != null)
                    {
                        if (path.IsCurved)
                        {
                            // Each sampled curve span holds CurveSampleCount points starting at
                            // index 1. Index 16 therefore sits at offset 15 of the first span, so
                            // the arrow lands between the span's two middle samples, giving one
                            // arrow per original span.
                            if (ii % CurveSampleCount == CurveSampleCount / 2)
                            {
                                arrowPositions.Add((next + current) * 0.5f);
                                // The arrow length covers the samples from 16 before ii to 15
                                // after it, which is roughly one whole span. The direction comes
                                // from the local tangent.
                                var length = Vector3.Distance(positions[ii - CurveSampleCount / 2], positions[ii - 1 + CurveSampleCount / 2]);
                                arrowDirections!.Add((next - current).normalized * length);
                            }
                        }
                        else
                        {
                            // Straight paths get one arrow per quad at the segment midpoint, and
                            // the arrow vector carries the segment length.
                            arrowPositions.Add((next + current) * 0.5f);
                            arrowDirections!.Add(next - current);
                        }
                    }
                }

                // Calculate edge intersection points, offset required if we are using a screen-space width
                var width = isScreenSpaceWidth ? screenSpaceWidth * Vector3.Distance(localCameraPosition, current) : path.Width;
                CalculateEdgeIntersections(previous, current, next, width, out var leftVertex, out var rightVertex);

                MeshBuilder.Vertices.Add(leftVertex);
                MeshBuilder.Vertices.Add(rightVertex);

                if (gradient != null)
                {
                    // Progress is measured over the whole list, handles included. For example,
                    // Count 5 gives 0.25, 0.5 and 0.75 for the three visited points. Both vertices
                    // of a pair share the colour.
                    var progress = (float)ii / (positions.Count - 1);
                    var color = gradient.Evaluate(progress);
                    MeshBuilder.Colors.Add(color);
                    MeshBuilder.Colors.Add(color);
                }

                previous = current;
                current = next;
            }

            ObjectPool.Release(positions);

            return MeshBuilder.Build();
        }

        /// <summary>
        /// Mutates positions in place and returns false when fewer than two points remain after
        /// dedupe. The order matters: dedupe works on the raw points, the loop closure must exist
        /// before the end handles copy its neighbours, and curve sampling needs the handles as
        /// tangent controls.
        /// </summary>
        public static bool SanitizePositions(List<Vector3> positions, float width, bool isReversed, bool isLooped, bool isCurved, bool dampenCurve, bool isScreenSpaceWidth, Vector3 localCameraPosition)
        {
            if (positions == null || positions.Count <= 1) return false;

            // Remove all points closer to the previous one than the width
            ShapeDataExtensions.RemoveDuplicates(positions, width, isScreenSpaceWidth, localCameraPosition);
            if (positions.Count <= 1) return false;

            if (isReversed)
                positions.Reverse();

            ShapeDataExtensions.SanitizeLoop(positions, isLooped);
            // Straight screen-space segments are split into eight parts, so the per-vertex
            // camera-based width can vary along long segments instead of only at the corners.
            if (!isCurved && isScreenSpaceWidth)
                SampleStraights(positions);
            AddEndHandles(positions, isLooped);

            if (isCurved)
                SampleCurve(positions, isLooped, dampenCurve);

            return true;
        }

        /// <summary>
        /// Gives the first and last real points a neighbour for direction calculations. A closed
        /// list A,B,C,A becomes C,A,B,C,A,B, wrapping around the seam. An open list gets mirrored
        /// points: with A=(0,0,0) and B=(1,0,0), (-1,0,0) is inserted before A.
        /// </summary>
        static void AddEndHandles(List<Vector3> positions, bool isLooped)
        {
            if (isLooped)
            {
                // Read before Insert, which shifts the indices.
                var start = positions[1];
                var before = positions[positions.Count - 2];
                positions.Insert(0, before);
                positions.Add(start);
            }
            else
            {
                var first = positions[0];
                var firstDiff = positions[1] - first;
                positions.Insert(0, first - firstDiff);

                var last = positions[positions.Count - 1];
                var lastDiff = positions[positions.Count - 2] - last;
                positions.Add(last - lastDiff);
            }
        }

        /// <summary>
        /// Consumes the handles. Each window of four points yields CurveSampleCount points for the
        /// span between its middle two. The final real point is then appended, and fresh handles
        /// are added around the sampled list. At least three entries are needed, which the handles
        /// guarantee.
        /// </summary>
        static void SampleCurve(List<Vector3> positions, bool isLooped, bool dampenCurve)
        {
            var curve = ObjectPool.AcquireList<Vector3>();

            var before = positions[0];
            var previous = positions[1];
            var next = positions[2];
            for (var ii = 3; ii < positions.Count; ii++)
            {
                var after = positions[ii];
                SampleCurve(before, previous, next, after, curve, dampenCurve);
                before = previous;
                previous = next;
                next = after;
            }

            curve.Add(previous);

            positions.Clear();
            positions.AddRange(curve);

            AddEndHandles(positions, isLooped);

            ObjectPool.Release(curve);
        }

        /// <summary>
        /// Emits the start point plus 31 interior Hermite samples at t = 1/32 to 31/32. The end
        /// point comes from the next span or from the final append.
        /// </summary>
        static void SampleCurve(Vector3 before, Vector3 previous, Vector3 next, Vector3 after, List<Vector3> curve, bool dampenCurve)
        {
            if (dampenCurve)
                DampenHandles(ref before, ref previous, ref next, ref after);

            curve.Add(previous);

            for (int jj = 1; jj < CurveSampleCount; jj++)
            {
                var point = SplineUtilities.CubicHermiteSpline((float)jj / CurveSampleCount, before, previous, next, after);
                curve.Add(point);
            }
        }

        /// <summary>
        /// Shortens an outer handle that is longer than the span between previous and next, by
        /// dividing it by 1 + sqrt(excess). Example: a span of 1 and a handle of 5 give 1 + sqrt(4)
        /// = 3, so the handle becomes 5/3 long.
        /// </summary>
        static void DampenHandles(ref Vector3 before, ref Vector3 previous, ref Vector3 next, ref Vector3 after)
        {
            var mainMagSqr = (previous - next).sqrMagnitude;

            // Computed at most once and shared by both sides.
            float? mainMag = null;

            var diff = before - previous;
            var diffMagSqr = diff.sqrMagnitude;
            if (diffMagSqr > mainMagSqr)
            {
                mainMag = Mathf.Sqrt(mainMagSqr);
                diff /= 1 + Mathf.Sqrt(Mathf.Sqrt(diffMagSqr) - mainMag.Value);
                before = diff + previous;
            }

            diff = after - next;
            diffMagSqr = diff.sqrMagnitude;
            if (diffMagSqr > mainMagSqr)
            {
                mainMag ??= Mathf.Sqrt(mainMagSqr);
                diff /= 1 + Mathf.Sqrt(Mathf.Sqrt(diffMagSqr) - mainMag.Value);
                after = diff + next;
            }
        }

        /// <summary>
        /// The output keeps the first point, then adds 8 points for each segment, the last of them
        /// on the segment's end point, so n points become 1 + 8(n-1).
        /// </summary>
        static void SampleStraights(List<Vector3> positions)
        {
            const int SAMPLES = 8;

            var curve = ObjectPool.AcquireList<Vector3>();

            var previous = positions[0];
            curve.Add(previous);
            for (var ii = 1; ii < positions.Count; ii++)
            {
                var current = positions[ii];

                for (var jj = 0; jj < SAMPLES; jj++)
                {
                    // Offset by 1 so we don't double-up on the main points
                    var progress = (jj + 1) / (float)SAMPLES;
                    var point = Vector3.LerpUnclamped(previous, current, progress);
                    curve.Add(point);
                }

                previous = current;
            }

            positions.Clear();
            positions.AddRange(curve);

            ObjectPool.Release(curve);
        }

        /// <summary>
        /// Places the left and right vertices at the mitred corner where the offset edges of the
        /// incoming and outgoing segments meet. The offsets lie in the XZ plane, so the ribbon
        /// stays flat whatever the height changes.
        /// </summary>
        static void CalculateEdgeIntersections(Vector3 previous, Vector3 current, Vector3 next, float width, out Vector3 left, out Vector3 right)
        {
            width *= 0.5f;
            var dirToPrevious = (current - previous).normalized;
            // This points from next back to current, the opposite sense of dirToPrevious, so a
            // straight run gives a dot product near -1.
            var dirToNext = (current - next).normalized;

            // Calculate edge offets from the centre point
            var edgeOffsetToPrevious = new Vector3(-dirToPrevious.z, 0f, dirToPrevious.x).normalized;
            var edgeOffsetToNext = new Vector3(-dirToNext.z, 0f, dirToNext.x).normalized;
            edgeOffsetToPrevious *= width;
            edgeOffsetToNext *= width;

            var dot = Vector3.Dot(dirToPrevious, dirToNext);
            // Check for a paralllel angle
            if (dot < -MinEdgeIntersectionDot || dot > MinEdgeIntersectionDot)
            {
                left = current - edgeOffsetToPrevious;
                right = current + edgeOffsetToPrevious;
                return;
            }

            var previousLeft = (previous - edgeOffsetToPrevious);
            var previousRight = (previous + edgeOffsetToPrevious);

            var nextLeft = (next - edgeOffsetToNext);
            var nextRight = (next + edgeOffsetToNext);

            // Find the intersection of both edge lines
            if (VALVIDEX.Utility.Trigonometry.ClosestPointsOnTwoLines(previousLeft, dirToPrevious, nextRight, dirToNext, false, false, out var l0, out var l1))
                left = (l0 + l1) * 0.5f;
            else
                left = current - edgeOffsetToPrevious;

            if (VALVIDEX.Utility.Trigonometry.ClosestPointsOnTwoLines(previousRight, dirToPrevious, nextLeft, dirToNext, false, false, out var r0, out var r1))
                right = (r0 + r1) * 0.5f;
            else
                right = current + edgeOffsetToPrevious; // this line actually does need to be edgeOffsetToPrevious
        }
    }
}
