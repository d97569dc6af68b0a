/*
 * Links ResourceInstances to their scene distributables and edits the key frames of every instance
 * of a task assignment. Each edit clones an instance's key frame set, changes the clone, and hands
 * the change tracking to the data controller inside one undo/redo context.
 * ApplyAnimationsRecursive applies a mount parent's animation before its child's, with a static
 * guard list that stops mounting cycles.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

public static class ObjectDistribution
{
    #region QueryDistributable

    public static IDistributableObject DistributableObject(this ResourceInstance resource)
    {
        return (IDistributableObject)resource.DistributableObject;
    }
    
    public static bool TryGetDistributableObject(this ResourceInstance resource, out IDistributableObject distributable)
    {
        if (resource.DistributableObject != null)
        {
            distributable = DistributableObject(resource);
            return true;
        }

        distributable = null;
        return false;
    }

    public static bool TryGetKeyFrames(this IDistributableObject distributable, out KeyFrameSet keyframes)
    {
        // False when there is no resource or it has no key frames.
        keyframes = distributable.Resource?.KeyFrames;
        return keyframes != null;
    }

    /// <summary>
    /// Unites the bounds of all keyframed instances, starting from null; null comes back when there
    /// are no instances or none has key frames.
    /// </summary>
    public static DateTimePeriod? GetKeyframeBounds(ResourceTaskAssignment assignment)
    {
        var instances = assignment.Instances;
        if (instances.IsNullOrEmpty())
            return null;

        DateTimePeriod? period = null;
        foreach (var resource in instances)
            if (resource.KeyFrames != null) // Only keyframed resources revert, that is, how can they reliably revert without keyframes?
                period = period.Encapsulate(resource.KeyFrames.Bounds);

        return period;
    }

    public static void CollectSortedDates(ResourceTaskAssignment assignment, List<DateTime> dates)
    {
        // The pooled set merges dates shared by several instances before the list is sorted
        // ascending; the set goes back to the pool afterwards.
        var dateSet = ObjectPool.AcquireSet<DateTime>();
        foreach (var resource in assignment.Instances)
            resource.KeyFrames?.CollectDates(dateSet);

        dates.Clear();
        dates.AddRange(dateSet);
        dates.Sort();

        ObjectPool.Release(dateSet);
    }
    
    public static void CollectInterpolations(ResourceTaskAssignment assignment, List<DateTime> dates, List<bool> interpolations)
    {
        // One false flag per date is prepared, and then each instance's key frames fill in the
        // flags.
        interpolations.Clear();
        while (interpolations.Count < dates.Count)
            interpolations.Add(false);

        foreach (var resource in assignment.Instances)
            resource.KeyFrames?.CollectInterpolations(dates, interpolations);
    }

    public static void SetKeyframesLinked(bool linked, List<DateTimePeriod> linkPeriods, ResourceTaskAssignment assignment, IProgrammeDataController dataController)
    {
        // Every instance's change below is recorded in the same undo/redo context, which closes
        // when the method returns.
        using var _ = UndoRedoGroup.OpenFirstContext();
 
        foreach (var resource in assignment.Instances)
        {
            // Instances without key frames are skipped.
            if (resource.KeyFrames == null || resource.KeyFrames.Count == 0)
                continue;

            // The clone, not the live set, is changed; the data controller applies it, and the
            // tracking is disposed at the end of each iteration.
            using var changeTracking = resource.KeyFrames.Clone().GetChangeTracking();
            changeTracking.KeyFrameSet.SetInterpolate(linked, linkPeriods);
            dataController.TaskResourceAssignInstanceKeyFrames(assignment, resource.Index, changeTracking);
        }
    }

    public static void RemoveKeyframes(List<DateTime> dateTimes, ICollection<IDistributableObject> clones, ResourceTaskAssignment assignment, IProgrammeDataController dataController)
    {
        using var _ = UndoRedoGroup.OpenFirstContext();
        
        foreach (var clone in clones)
        {
            if (!clone.TryGetKeyFrames(out var keyframeSet))
                continue;
            
            using var changeTracking = keyframeSet.Clone().GetChangeTracking();
            // When removal fails, a warning is logged and that object's key frames are left as
            // they are.
            if (!changeTracking.KeyFrameSet.Remove(dateTimes))
            {
                Log.Warning($"Failed to remove dates {dateTimes.DeepToString(", ")} from {keyframeSet.DeepToString()}");
                continue;
            }
                    
            dataController.TaskResourceAssignInstanceKeyFrames(assignment, clone.Resource.Index, changeTracking);
        }
    }

    public static void MoveAssignmentKeyframes(List<DateTime> oldDateTimes, TimeSpan moveSpan, ResourceTaskAssignment assignment, IProgrammeDataController dataController)
    {
        using var _ = UndoRedoGroup.OpenFirstContext();
 
        foreach (var resource in assignment.Instances)
        {
            if (resource.KeyFrames == null || resource.KeyFrames.Count == 0)
                continue;

            using var changeTracking = resource.KeyFrames.Clone().GetChangeTracking();
            
            changeTracking.KeyFrameSet.Move(oldDateTimes, moveSpan);
            
            dataController.TaskResourceAssignInstanceKeyFrames(assignment, resource.Index, changeTracking);
        }
    }

    /// <summary>
    /// Appends to the two parallel lists one entry per keyframed instance: its index and a new set
    /// holding its frames at the exact dates. Example: with date d1, instance A with a frame at d1
    /// and B without, the lists get A with one frame and B with an empty set, and the result is
    /// true. It is true only if some set got a frame.
    /// </summary>
    public static bool TryCopyKeyFrames(List<DateTime> dateTimes, ResourceTaskAssignment assignment, List<int> instanceIndices, List<KeyFrameSet> keyFrameSets)
    {
        if (assignment == null || assignment.Instances.IsNullOrEmpty())
            return false;
        
        var any = false;
        foreach (var resource in assignment.Instances)
        {
            var keyFrames = resource.KeyFrames;
            if (keyFrames == null || keyFrames.Count == 0)
                continue;

            using var changeTracking = new KeyFrameSet().GetChangeTracking();
            var target = changeTracking.KeyFrameSet;
            foreach (var dateTime in dateTimes)
            {
                if (keyFrames.TryGetExact(dateTime, out var keyFrame))
                    target.AddOrSet(keyFrame, keyFrames.GetParentGuid(keyFrame.ParentIndex), true);
            }

            instanceIndices.Add(resource.Index);
            keyFrameSets.Add(target);

            if (target.Count > 0)
                any = true;
        }
        
        return any;
    }

    /// <summary>
    /// Distributables whose animation is being applied at the moment, shared by both overloads
    /// below.
    /// </summary>
    private static readonly List<IDistributableObject> RecursionGuard = new();

    private static string GetRecursiveMountError(IDistributableObject distributable)
    {
        var stringBuilder = ObjectPool.AcquireStringBuilder()
            .Append("Recursive Resource Mounting Detected: ");

        foreach (var mounted in RecursionGuard)
            stringBuilder.Append(mounted.SelectableName).Append(" -> ");

        stringBuilder.Append(distributable.SelectableName);
        return ObjectPool.ReleaseToString(stringBuilder);
    }
    
    /// <summary>
    /// Applies the mount parent chain first and records each object's previous CurrentDate in
    /// parent-first order. Example: A mounted on B appends B's old date, then A's.
    /// </summary>
    public static void ApplyAnimationsRecursive(IDistributableObject distributable, DateTime dateTime, List<DateTime> previousDateTimes)
    {
        if (distributable == null)
            return;
        
        if (RecursionGuard.Contains(distributable))
        {
            Debug.LogWarning(GetRecursiveMountError(distributable));
            return;
        }
        
        try
        {
            RecursionGuard.Add(distributable);
            ApplyAnimationsRecursive(distributable.MountPoints?.CurrentParent?.Owner, dateTime, previousDateTimes);
            previousDateTimes.Add(distributable.CurrentDate);
            distributable.ApplyAnimation(dateTime, ignoreIfSameDate: true);
        }
        finally
        {
            // Removed in finally so an exception leaves no entry that would later look like a
            // cycle.
            RecursionGuard.Remove(distributable);
        }
    }

    /// <summary>
    /// Consumes dates from the front in the same parent-first order, so a list filled by the
    /// overload above puts each object back at its previous date.
    /// </summary>
    public static void ApplyAnimationsRecursive(IDistributableObject distributable, List<DateTime> dateTimes)
    {
        if (distributable == null)
            return;
        
        if (RecursionGuard.Contains(distributable))
        {
            Debug.LogWarning(GetRecursiveMountError(distributable));
            return;
        }
        
        try
        {
            RecursionGuard.Add(distributable);
            ApplyAnimationsRecursive(distributable.MountPoints.CurrentParent?.Owner, dateTimes);
            var popDateTime = dateTimes.RemoveAtGet(0);
            distributable.ApplyAnimation(popDateTime, ignoreIfSameDate: true);
        }
        finally
        {
            RecursionGuard.Remove(distributable);
        }
    }

    #endregion
}
