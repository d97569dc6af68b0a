/*
 * Finds the smallest value and its index in a native float array by splitting the array into 16
 * contiguous groups. Each group is reduced by its own job into one slot of _groupedValues and
 * _groupedIndices. Schedule returns the combined handle; once that handle is completed, IndexOfMin
 * scans the group minima on the calling thread. Clear, or a count of zero or less, makes the next
 * IndexOfMin report -1.
 */
using System;
using Lorsania.Unity;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class MinValueQuery : IDisposable
{
    private int _groupCount;
    private NativeArray<JobHandle> _jobs;
    private NativeArray<float> _groupedValues;
    private NativeArray<int> _groupedIndices;

    public struct Job : IJob
    {
        [ReadOnly] public int start;
        [ReadOnly] public NativeSlice<float> values;
        /// <summary>
        /// Each job writes one element of the shared arrays through its own one-length slice; the
        /// attribute lets all 16 jobs be scheduled together on the same arrays.
        /// </summary>
        [WriteOnly, NativeDisableContainerSafetyRestriction] public NativeSlice<float> groupedValues;
        [WriteOnly, NativeDisableContainerSafetyRestriction] public NativeSlice<int> groupedIndices;

        public void Execute()
        {
            var index = IndexOfMin(values, out var min);
            groupedValues[0] = min;
            // index is relative to the slice, and adding start gives the position in the full
            // array. An empty or all-NaN slice yields -1 with an infinite minimum, which never
            // wins the outer scan.
            groupedIndices[0] = start + index;
        }

        private static int IndexOfMin(NativeSlice<float> values, out float min)
        {
            min = float.PositiveInfinity;
            var index = -1;

            for (var i = 0; i < values.Length; i++)
            {
                var value = values[i];
                // Strict greater-than keeps the first of several equal minima, and a NaN value
                // never replaces min.
                if (min > value)
                {
                    min = value;
                    index = i;
                }
            }

            return index;
        }
    }

    public void Dispose()
    {
        JobUtilities.TryDispose(ref _jobs);
        JobUtilities.TryDispose(ref _groupedValues);
        JobUtilities.TryDispose(ref _groupedIndices);
    }

    public void Clear()
    {
        _groupCount = 0;
    }

    public JobHandle Schedule(NativeArray<float> values, int count, JobHandle dependsOn = default)
    {
        if (count <= 0)
        {
            Clear();
            return dependsOn;
        }

        _groupCount = 16;
        JobUtilities.EnsureCapacity(ref _jobs, _groupCount, 16);
        JobUtilities.EnsureCapacity(ref _groupedValues, _groupCount, 16);
        JobUtilities.EnsureCapacity(ref _groupedIndices, _groupCount, 16);

        // Example: a count of 100 gives a groupSize of 7; groups 0–13 take 7 each, group 14 takes
        // 2 and group 15 takes 0.
        var groupSize = Mathf.CeilToInt(count / (float)_groupCount);
        var start = 0;

        for (var iGroup = 0; iGroup < _groupCount; iGroup++)
        {
            // count shrinks as groups are taken, so the last groups get the remainder or nothing.
            var length = math.min(count, groupSize);
            var job = new Job
            {
                start = start,
                values = values.Slice(start, length),
                groupedValues = _groupedValues.Slice(iGroup, 1),
                groupedIndices = _groupedIndices.Slice(iGroup, 1),
            };
            _jobs[iGroup] = job.Schedule(dependsOn);
            start += length;
            count -= length;
        }

        return JobHandle.CombineDependencies(_jobs);
    }

    /// <summary>
    /// Must be called only after the handle from Schedule has completed; maps the winning group
    /// back to its stored global index.
    /// </summary>
    public int IndexOfMin(out float min)
    {
        var iGroup = IndexOfMin(_groupedValues, _groupCount, out min);
        if (iGroup < 0)
        {
            return -1;
        }

        return _groupedIndices[iGroup];
    }

    public static int IndexOfMin(NativeArray<float> values, int count, out float min)
    {
        min = float.PositiveInfinity;
        var index = -1;

        for (var i = 0; i < count; i++)
        {
            var value = values[i];
            if (min > value)
            {
                min = value;
                index = i;
            }
        }

        return index;
    }
}
