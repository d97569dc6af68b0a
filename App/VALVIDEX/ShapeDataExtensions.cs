/*
 * Point-list helpers for shapes: thinning points that sit too close to their neighbour, closing a
 * loop, and checking task membership.
 */
#nullable enable
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VALVIDEX.Controller;
using UnityEngine;

namespace VALVIDEX
{
    /// <summary>
    /// Collection of extension methods for <see cref="IShapeData"/>
    /// </summary>
    public static class ShapeDataExtensions
    {
        /// <summary>
        /// Uses the camera-scaled threshold when screenSpaceWidth is true, and the fixed one
        /// otherwise.
        /// </summary>
        public static void RemoveDuplicates(this List<Vector3> positions, float width, bool screenSpaceWidth, Vector3 localCameraPosition)
        {
            if (screenSpaceWidth)
            {
                RemoveDuplicates(positions, width, localCameraPosition);
                return;
            }

            RemoveDuplicates(positions, width);
        }

        /// <summary>
        /// Walks backwards, comparing each point with the last kept point after it. The threshold
        /// is screenSpaceWidth times the point's camera distance, so points far from the camera are
        /// thinned more. Removing at ii does not shift the indices still to visit. The last point
        /// is always kept, and the list must not be empty.
        /// </summary>
        public static void RemoveDuplicates(this List<Vector3> positions, float screenSpaceWidth, Vector3 localCameraPosition)
        {
            var prev = positions[^1];
            for (var ii = positions.Count - 2; ii >= 0; --ii)
            {
                var curr = positions[ii];

                var cameraDistance = Vector3.Distance(localCameraPosition, curr);
                var comparativeWidth = (screenSpaceWidth * cameraDistance);
                comparativeWidth *= comparativeWidth;

                if ((curr - prev).sqrMagnitude <= comparativeWidth)
                    positions.RemoveAt(ii);
                else prev = curr;
            }
        }

        public static void RemoveDuplicates(this List<Vector3> positions, float fixedWidth)
        {
            // The threshold is a tenth of the width, compared squared: width 2 gives 0.2, which
            // squares to 0.04.
            fixedWidth *= 0.1f;

            var comparativeWidth = fixedWidth * fixedWidth;

            var prev = positions[^1];
            for (var ii = positions.Count - 2; ii >= 0; --ii)
            {
                var curr = positions[ii];
                if ((curr - prev).sqrMagnitude <= comparativeWidth)
                    positions.RemoveAt(ii);
                else prev = curr;
            }
        }

        public static void SanitizeLoop(this List<Vector3> positions, bool isLooped)
        {
            if (isLooped)
            {
                // Ensure the last point is the same as the first for looping
                var start = positions[0];
                // Unity's Vector3 inequality is approximate, so a last point within a tiny
                // distance of the first already counts as closed.
                if (positions[^1] != start)
                    positions.Add(start);
            }
        }

        public static bool IsInTask(this IShapeData shape, ProgrammeTask? task)
        {
            // A null task never matches.
            return task != null && shape.TaskIds.Contains(task.UniqueId);
        }
    }
}
