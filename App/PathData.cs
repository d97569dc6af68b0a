using Quanovia.Runtime.Common;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using VALVIDEX;

    /// <summary>
    /// A path shape whose points can be joined straight or by a curve through them. Length and the
    /// cumulative table are not serialized, so they must be rebuilt with CalculateLength after
    /// loading or editing points.
    /// </summary>
    public class PathData : ShapeData
    {
        public static readonly LocalPrefs.Float DefaultWidth = LocalPrefs.Float.Get("PathData.DefaultWidth", 1.0f);

        /// <summary>
        /// The amount of separate points along a path to check through for curves when getting position along path.
        /// </summary>
        /// <remarks>
        /// The higher this value is, the more accurate path curvature will be.
        /// </remarks>
        public const int SubSegmentCount = 16;

        public override string SelectableType => "Path";

        /// <summary>
        /// The length of the path.
        /// </summary>
        [JsonIgnore]
        public float Length;

        /// <summary>
        /// Running length at the end of each sub-segment, SubSegmentCount entries per pair of
        /// points. For 3 points that gives 32 ascending entries, the last one equal to Length.
        /// </summary>
        [JsonIgnore]
        private List<float> _cumulativeSubSegmentLengths;

        /// <summary>
        /// The width the path extends on either side of the line when drawing 3D shapes
        /// </summary>
        public float Width;

        public bool IsClosed;
        public bool IsReversed;
        public bool IsCurved;

        /// <summary>
        /// The speed limit for devices travelling across the path.
        /// </summary>
        /// <remarks>
        /// Currently has no effect, as it is not yet implemented.
        /// </remarks>
        public float SpeedLimit;

        public PathData()
        {
            Width = DefaultWidth;
        }

        public PathData(string guid, PathCreateData createData)
            : base(guid, createData.Name, createData.Color, createData.TaskIds, createData.Transform, createData.Positions.ConvertAll(x => x.ToVector3()))
        {
            Width = createData.Width;
            IsClosed = createData.IsClosed;
            IsCurved = createData.IsCurved;
            IsReversed = createData.IsReversed;
        }

        public override void CopyFrom(IShapeData other)
        {
            base.CopyFrom(other);
            if (other is PathData path)
            {
                Length = path.Length;
                // Copied into a new list so that a later CalculateLength on one path does not
                // change the table of the other.
                _cumulativeSubSegmentLengths = path._cumulativeSubSegmentLengths.ToListCopy();
                Width = path.Width;
                IsClosed = path.IsClosed;
                IsCurved = path.IsCurved;
                IsReversed = path.IsReversed;
                SpeedLimit = path.SpeedLimit;
            }
        }

        public override void SanitizePositions()
        {
            if (!Positions.IsNullOrEmpty())
            {
                // The path's own width is passed here in place of the fixed 1 used by the base
                // class.
                Positions.RemoveDuplicates(Width);
                Positions.SanitizeLoop(IsClosed);
            }
        }

        public override bool TryCloseLoop(bool isClosed = true)
        {
            if (!base.TryCloseLoop(isClosed))
                return false;
            
            IsClosed = isClosed;
            return true;
        }

        /// <summary>
        /// Gets the position along a path of distance away from it's starting position in a local space.
        /// </summary>
        /// <param name="distance">The distance along to the path to return.</param>
        /// <param name="forward">The direction where the device should be oriented when passing along a path at <paramref name="distance"/> along the path.'</param>
        /// <returns>The position at distance away from the path's start.</returns>
        public Vector3 GetLocalPositionAtDistance(float distance, out Vector3 forward) =>
            IsCurved
                ? GetLocalPositionAtDistanceCurved(distance, out forward)
                : GetLocalPositionAtDistanceStraight(distance, out forward);

        /// <summary>
        /// Walks point to point, taking away each span's length from distance until the remaining
        /// distance fits inside a span.
        /// </summary>
        private Vector3 GetLocalPositionAtDistanceStraight(float distance, out Vector3 forward)
        {
            if (Positions == null || Positions.Count == 0)
            {
                forward = default;
                return default;
            }

            if (Positions.Count == 1)
            {
                forward = default;
                return Positions[0];
            }

            // Keeps the remaining distance from the start of the previous lap, so a closed loop
            // can tell when a whole lap removed nothing.
            var totalDistance = distance;

            var previous = Positions[0];
            var index = 1;
            while (true)
            {
                Vector3 current = Positions[index];
                
                Vector3 delta = current - previous;
                var length = delta.magnitude;

                // Compare allows for Zero prior to Infinity. This allows for repeated distances to be treated as Zero, by putting distance above current.
                if (distance <= length || Mathf.Approximately(distance, length))
                {
                    forward = delta.normalized;
                    previous += forward * distance;
                    if (IsReversed)
                        forward = -forward;
                    return previous;
                }
                
                // Bring us around to the end of this section
                distance -= length;
                
                // Increment the index to the next point
                index++;

                // If we have reached the end of the positions, then either loop to the first point, or stop, depending on whether this is a closed path.
                if (index >= Positions.Count)
                {
                    if (IsClosed)
                    {
                        // A lap that did not shrink the remaining distance means the loop has zero
                        // length, so the walk stops here to avoid looping forever.
                        if (totalDistance <= distance)
                        {
                            forward = default;
                            return previous;
                        }
                        totalDistance = distance;
                        index = 0;
                    }
                    else
                    {
                        // On an open path a distance past the end stays on the last point and
                        // keeps the last span's direction.
                        forward = delta.normalized;
                        return current;
                    }
                }

                // Get the next point to compare to
                previous = current;
            }
        }

        private Vector3 GetLocalPositionAtDistanceCurved(float distance, out Vector3 forward)
        {
            if (Positions == null || Positions.Count == 0)
            {
                forward = Vector3.forward;
                return default;
            }

            if (Positions.Count == 1)
            {
                forward = Vector3.forward;
                return Positions[0];
            }

            // The table is filled on first use. After points change, CalculateLength must be
            // called again or the stale table is searched.
            if (_cumulativeSubSegmentLengths.IsNullOrEmpty())
                CalculateLength();

            if (IsClosed)
            {
                // Wraps distance into 0 to Length, so -1 on a 10 long loop gives 9.
                distance %= Length;
                if (distance < 0)
                    distance += Length;
            }
            else
            {
                if (distance <= 0)
                {
                    var first = Positions[0];
                    var second = Positions[1];
                    
                    Vector3 delta = second - first;
                    forward = delta.normalized;
                    
                    return first;
                }
                
                if (distance >= Length)
                {
                    Vector3 last = Positions[Positions.Count - 1];
                    Vector3 beforeLast = Positions[Positions.Count - 2];

                    Vector3 delta = last - beforeLast;
                    forward = delta.normalized;
                    
                    return last;
                }
            }

            // Finds the first sub-segment whose running length reaches distance. With
            // SubSegmentCount 16, index 20 means point pair 1, sub-step 4.
            var index = _cumulativeSubSegmentLengths.BinarySearch(distance);
            // If the element is not present in the array, Array.BinarySearch() returns
            // the bitwise complement of the index of the next element that
            // is larger than item or, if there is no larger element, the bitwise
            // complement of Length.
            if (index < 0)
                index = ~index;

            var segmentIndex = index / SubSegmentCount;
            // Distances that fall past the table's end use the straight-line walk instead.
            if (index >= _cumulativeSubSegmentLengths.Count)
            {
                return GetLocalPositionAtDistanceStraight(distance, out forward);
            }

            var localIndex = index - segmentIndex * SubSegmentCount;

            // Turns the sub-step into a curve parameter, then adds the fraction within it. For
            // index 20, halfway through, t = 4/16 + 0.5/16 = 0.28125.
            var t = localIndex / (float)SubSegmentCount;

            var min = index > 0
                ? _cumulativeSubSegmentLengths[index - 1]
                : 0;

            var max = _cumulativeSubSegmentLengths[index];

            t += Mathf.InverseLerp(min, max, distance) / SubSegmentCount;

            EvaluateCurve(segmentIndex, t, Positions[segmentIndex], Positions[segmentIndex + 1], out var position, out forward);

            return position;
        }

        /// <summary>
        /// Hermite evaluation between two points. The outer control points are the nearest
        /// differing neighbours, so repeated points do not flatten the tangent.
        /// </summary>
        private void EvaluateCurve(int previousIndex, float t, Vector3 previousPosition, Vector3 nextPosition, out Vector3 position)
        {
            t = Mathf.Clamp01(t);
            Vector3 previously = GetNextPoint(previousIndex, - 1, previousPosition);
            Vector3 next = GetNextPoint(previousIndex + 1, 1, nextPosition);
            position = SplineUtilities.CubicHermiteSpline(t, previously, previousPosition, nextPosition, next);
        }

        private void EvaluateCurve(int previousIndex, float t, Vector3 previousPosition, Vector3 nextPosition, out Vector3 position, out Vector3 forward)
        {
            t = Mathf.Clamp01(t);

            Vector3 previously = GetNextPoint(previousIndex, - 1, previousPosition);
            Vector3 next = GetNextPoint(previousIndex + 1, 1, nextPosition);
            position = SplineUtilities.CubicHermiteSpline(t, previously, previousPosition, nextPosition, next);

            // Sample the spline slightly before and after t to estimate the direction of travel along the path.
            var previousForward = SplineUtilities.CubicHermiteSpline(Mathf.Clamp01(t - 0.01f), previously, previousPosition, nextPosition, next);
            var nextForward = SplineUtilities.CubicHermiteSpline(Mathf.Clamp01(t + 0.01f), previously, previousPosition, nextPosition, next);
            forward = (nextForward - previousForward).normalized;
        }

        /// <summary>
        /// Finds the next point that does not match the point passed.
        /// </summary>
        /// <param name="index">Index of the point to start from, or closest off the edge of the end.</param>
        /// <param name="direction">The direction to check. 1 or -1.</param>
        /// <param name="current">The point you are trying to get past.</param>
        /// <returns>The next point that is not <paramref name="current"/>.</returns>
        private Vector3 GetNextPoint(int index, int direction, Vector3 current)
        {
            if (Positions.Count == 0) return current;
            if (Positions.Count == 1) return Positions[0];

            var start = index;
            var count = Positions.Count;

            while (true)
            {
                index += direction;
                if (IsClosed) index = (index % count + count) % count;
                // Coming back round to the start means every point equals current, so the search
                // stops.
                if (index == start) return current;

                // The unsigned cast turns a negative index into a huge value, so one compare
                // checks both bounds.
                if (IsClosed || (uint)index < (uint)count)
                {
                    var actualIndex = index % count;
                    if (actualIndex < 0) actualIndex += count;
                    
                    Vector3 position = Positions[actualIndex];
                    if (position != current)
                        return position;
                    
                    continue;
                }

                break;
            }

            if (index <= 0)
            {
                Vector3 first = Positions[0];
                Vector3 second = Positions[1];
                // Mirrored point, e.g. first (0,0,0) and second (1,0,0) give (-1,0,0).
                return first + (first - second);
            }

            if (index >= count - 1)
            {
                Vector3 last = Positions[count - 1];
                Vector3 beforeLast = Positions[count - 2];
                return last + (last - beforeLast);
            }

            Vector3 previous = Positions[index - direction];
            return current + (current - previous);
        }

        /// <summary>
        /// Gets a local position along a path at a progress value between 0 and 1. Note that progress is equivalent to meters on a straight path, so shorter paths will move faster.
        /// </summary>
        /// <param name="progress">The progress along the path to retrieve. Non looped paths clamp this value between 0 and 1. Looped paths extend it.</param>
        /// <param name="forward">The direction where the device should be oriented when passing along a path at <paramref name="progress"/> along the path.'</param>
        /// <returns></returns>
        public Vector3 GetLocalPositionAtProgress(float progress, out Vector3 forward)
        {
            // Progress is scaled by Length, so Length must already be calculated or every position
            // comes out at the start.
            progress = progress.WrapInclusive(1);
            return GetLocalPositionAtDistance(progress * Length, out forward);
        }

        public float CalculateLength()
        {
            // The result is also stored in Length, and for curves the sub-segment table is
            // rebuilt.
            return Length = IsCurved
                ? CalculateCurvedLength(Positions, ref _cumulativeSubSegmentLengths)
                : CalculateStraightLength(Positions);
        }

        public static float CalculateStraightLength(List<Vector3> positions)
        {
            // Fewer than two points have no span, so the length is 0.
            if (positions == null || positions.Count < 2)
                return 0;

            var length = 0f;
            Vector3 lastPosition = positions[0];
            
            for (var i = 1; i < positions.Count; i++)
            {
                Vector3 position = positions[i];
                
                length += Vector3.Distance(lastPosition, position);

                lastPosition = position;
            }

            return length;
        }

        /// <summary>
        /// Sums chord lengths over SubSegmentCount samples per span, recording the running total
        /// after each sample for later lookup.
        /// </summary>
        private float CalculateCurvedLength(List<Vector3> positions, ref List<float> cumulativeSubSegmentLengths)
        {
            if (positions == null || positions.Count < 2)
                return 0;

            var length = 0f;

            if (cumulativeSubSegmentLengths == null)
                cumulativeSubSegmentLengths = new List<float>(positions.Count * SubSegmentCount);
            else
                cumulativeSubSegmentLengths.Clear();

            Vector3 previousPosition = positions[0];
            Vector3 lastPosition = previousPosition;
            for (var i = 1; i < positions.Count; i++)
            {
                Vector3 nextPosition = positions[i];

                for (var j = 0; j < SubSegmentCount; j++)
                {
                    // Samples start at 1/16 and not 0, since the start of each span is already
                    // held in lastPosition.
                    var t = (j + 1) / (float) SubSegmentCount;
                    EvaluateCurve(i - 1, t, previousPosition, nextPosition, out var position);

                    length += Vector3.Distance(lastPosition, position);
                    cumulativeSubSegmentLengths.Add(length);

                    lastPosition = position;
                }

                previousPosition = nextPosition;
            }

            return length;
        }
        
        /// <summary>
        /// Gets the progress along a path closest to <paramref name="localPosition"/> in local space.
        /// </summary>
        /// <param name="localPosition"></param>
        /// <returns>The progress along a path that is closest to the <paramref name="localPosition"/>.</returns>
        /// <remarks>
        /// Return value is between 0 and 1.
        /// </remarks>
        public float GetClosestProgress(Vector3 localPosition)
        {
            // Uses straight spans even for curved paths.
            if (Positions.Count <= 1)
                return 0f;

            var totalLength = 0f;
            var alongLength = 0f;

            var closestDistance = float.PositiveInfinity;

            Vector3 previous = Positions[0];

            for (var i = 1; i < Positions.Count; i++)
            {
                Vector3 current = Positions[i];
                
                GetDistanceToLineSegment(previous, current, localPosition, out var distanceAB, out var distanceAlongLine, out var distanceToLine);

                if (closestDistance > distanceToLine)
                {
                    closestDistance = distanceToLine;
                    alongLength = totalLength + distanceAlongLine;
                }

                totalLength += distanceAB;
                previous = current;
            }

            // When every point sits in the same place, totalLength is 0 and this division gives
            // NaN.
            return alongLength / totalLength;
        }

        /// <summary>
        /// distanceAlongLine runs from 0 to distanceAB. Points before a or beyond b are measured to
        /// that end point.
        /// </summary>
        public static void GetDistanceToLineSegment(Vector3 a, Vector3 b, Vector3 point, out float distanceAB, out float distanceAlongLine, out float distanceToLine)
        {
            // Determine the distance from a point to a line segment
            var ap = point - a;
            var ab = b - a;
            
            distanceAB = Mathf.Sqrt(ab.sqrMagnitude);
            
            var result = Vector3.Dot(ab, ap);
            // A dot product of 0 or less means the point's projection falls at or before a.
            if (result <= 0.0f) 
            {
                distanceAlongLine = 0f;
                distanceToLine = ap.magnitude;
                return;
            }

            // A dot product of at least |ab|² means the projection falls at or beyond b.
            if (result >= ab.sqrMagnitude)
            {
                distanceAlongLine = distanceAB;
                distanceToLine = Vector3.Distance(point, b);
                return;
            }

            // Normalise
            ab /= distanceAB;
            distanceAlongLine = Vector3.Dot(ab, point) - Vector3.Dot(ab, a);
            var pointOnLine = a + (ab * distanceAlongLine);
            distanceToLine = Vector3.Distance(point, pointOnLine);
        }

        public static string SafeName(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? "New Path" : name;
        }

        public override string GetDescriptionInternal()
        {
            // Paths of zero width leave out the "Path" prefix.
            return Width > 0
                ? $"Path [{Positions.SafeCount()} points]"
                : $"{Positions.SafeCount()} points";
        }

        public override void Remove()
        {
            Injector.Resolve<IPathDataController>().SetRemoved(GUID, true);
        }

        public override void SetTasks(HashSet<int> taskIds)
        {
            Injector.Resolve<IPathDataController>().EditProperties(GUID, Name, Color, SpeedLimit, taskIds);
        }

        public override void Edit()
        {
            var shapeToolsController = Injector.Resolve<IShapeToolsController>();
            shapeToolsController.EditPath(this);
        }

        protected override void EndTransforming()
        {
            // Holds the transform from before the move so undo can restore it once the controller
            // has applied the new one.
            VbTransform oldTransform = this.VbTransform;
            VbTransform newTransform = VbTransformExtensions.From(transform);

            var pathDataController = Injector.Resolve<IPathDataController>();
            // The current undo group is taken now, because the callback may run after the group
            // has changed.
            IUndoRedoGroup undoRedoGroup = IUndoRedoGroup.Current;
            pathDataController.SetTransform(GUID, newTransform, OnTransformed, () => TransformableUtils.Transformed(this));

            void OnTransformed(IEvent result)
            {
                var oldTransformData = new PathTransformData(oldTransform);

                var transformData = new TypedEvent<PathTransformData>(result);
                // Both the new event and its undo data are marked so local changes are applied
                // rather than ignored.
                transformData.Data.DontIgnoreLocal = oldTransformData.DontIgnoreLocal = true;
                transformData.SerializeData();

                RegisterUndo(transformData, oldTransformData, undoRedoGroup);
            }
        }
    }
