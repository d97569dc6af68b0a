/*
 * Spreads a keyframe edit to parent resources: every parent assignment of the edited objects gets
 * a keyframe at the same date. Parent assignments come from two sources. One is each object's
 * direct parent, looked up by GUID, when it is a mount point. The other is the chain found by
 * walking up from each object at that date. Both go into one pooled set that is released at the
 * end. CreateKeyFrame then applies the editor's own target when it already covers exactly that
 * assignment's clones, and otherwise applies a new target built from all of them.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public static class ResourceKeyframeUtilities
{
    /// <summary>
    /// An empty list gives false; the loop stops at the first set that reports a parent change at
    /// the date.
    /// </summary>
    public static bool IsParentChange(DateTime dateTime, List<KeyFrameSet.ChangeTracking> changeTrackings)
    {
        foreach (var tracking in changeTrackings)
        {
            if (tracking.KeyFrameSet.IsParentChange(dateTime))
                return true;
        }
        return false;
    }

    public static void AddKeyframeToParents(IResourceKeyframeEditor resourceKeyframeEditor, IDistributableObjects distributableObjects, IResourceKeyframeTargetInfo target)
    {
        var date = target.DateTime;
        var parentAssignments = ObjectPool.AcquireSet<ResourceTaskAssignment>();

        foreach (var objInfo in target.AllObjects)
        {
            // Only parents that are resource mount points count, and it is their owner's
            // assignment that is added.
            if (Transformers.Instance.TryGet(objInfo.ParentGuid, out var parent) &&
                parent is ResourceMountPoint parentMountPoint)
            {
                parentAssignments.Add(parentMountPoint.Owner.Resource.Assignment);
            }
        }

        foreach (var objInfo in target.AllObjects)
        {
            GatherParentRecursive(date, objInfo.Object, parentAssignments);
        }

        foreach (var assignment in parentAssignments)
        {
            CreateKeyFrame(resourceKeyframeEditor, distributableObjects, date, assignment);
        }

        ObjectPool.Release(parentAssignments);
    }

    static void GatherParentRecursive(DateTime dateTime, IDistributableObject child, HashSet<ResourceTaskAssignment> parentAssignments)
    {
        // Stops when the child's own assignment is already gathered.
        if (parentAssignments.Contains(child.Resource.Assignment))
            return;

        // A visited set ends cycles, so each assignment is walked once even if already gathered.
        var visited = new HashSet<ResourceTaskAssignment> { child.Resource.Assignment };
        GatherParentChain(dateTime, child, parentAssignments, visited);
    }

    private static void GatherParentChain(DateTime dateTime, IDistributableObject child, HashSet<ResourceTaskAssignment> parentAssignments, HashSet<ResourceTaskAssignment> visited)
    {
        var parentPoint = DistributableObjects.FindParent(dateTime, child);

        // visited.Add fails for an assignment already met on this walk, which ends the chain.
        if (parentPoint != null && visited.Add(parentPoint.Owner.Resource.Assignment))
        {
            parentAssignments.Add(parentPoint.Owner.Resource.Assignment);
            GatherParentChain(dateTime, parentPoint.Owner, parentAssignments, visited);
        }
    }

    public static void CreateKeyFrame(IResourceKeyframeEditor resourceKeyframeEditor, IDistributableObjects distributableObjects, DateTime dateTime, ResourceTaskAssignment assignment)
    {
        if (!distributableObjects.TryGetClones(assignment, out var clones))
            return;

        // Example: target objects {c1, c2} and clones {c2, c1} match in any order, so the editor's
        // own pending target is applied as it is.
        if (resourceKeyframeEditor.TryGetTarget(out var target) && ContentsAreEquivalent(target.SelectedObjects, clones))
        {
            resourceKeyframeEditor.Apply();
            return;
        }

        var template = clones[0].ResourceModel.ResourceData;
        resourceKeyframeEditor.ApplyTo(new ResourceKeyframeEditor.TargetInfo(dateTime, clones, assignment, template));
    }

    private static bool ContentsAreEquivalent(List<ResourceKeyFrameObjectInfo> selectedObjects, List<IDistributableObject> clones)
    {
        // The counts must match and each selected object must be among the clones.
        if (selectedObjects.Count != clones.Count)
            return false;

        for (int i = 0; i < selectedObjects.Count; i++)
        {
            if (!clones.Contains(selectedObjects[i].Object))
                return false;
        }

        return true;
    }
}
