/*
 * Edits resource task assignments: it removes instances, a resource, or a task's resource, and
 * changes allocation. It also declares the resource timeline items, a read-only map from resource
 * to timeline item with popup events and bar lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA.Resources;

public interface IResourceTaskAssignments
{
    /// <summary>
    /// Takes any collection of instances to remove from the one assignment.
    /// </summary>
    void AssignmentRemoveInstances(ResourceTaskAssignment assignment, ICollection<ResourceInstance> selection);
    void RemoveResource(ProgrammeResource resource); 
    void TaskChangeAllocation(ResourceTaskAssignment assignment, int allocationChange);
    void TaskRemoveResource(ResourceTaskAssignment assignment);
}

/// <summary>
/// Read-only for its users, keyed by programme resource.
/// </summary>
public interface IResourceTimelineItems : IReadOnlyEventfulDictionary<ProgrammeResource, ResourceTimelineItem>
{
    event Action<ProgrammeTask, RectTransform, bool> OnShowTaskPopup;
    event Action<ProgrammeResource, RectTransform, bool> OnShowResourcePopup;

    /// <summary>
    /// Follows the Try pattern: it returns false, and no usable bar, when the task has none.
    /// </summary>
    bool TryGetBar(ProgrammeTask task, out ResourceTimelineBar bar);
}
