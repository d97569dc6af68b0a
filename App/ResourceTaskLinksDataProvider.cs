/*
 * Adds a task link for each task assignment reachable from the inspected resource targets.
 * Assignments and resource instances are traced back to their ProgrammeResource, and ResourceData
 * is resolved through the resource cache by Guid. Every normal, consumable and permanent
 * assignment then becomes a TaskLinkData appended to the shared TaskLinkList. A static Gathered
 * set, cleared on each call, keeps an assignment from being listed twice when several targets lead
 * to it.
 */
using VALVIDEX.Controller;
using Deets;
using System.Collections.Generic;
using UnityEngine.Events;
using TELSANIA.Resources;

public class ResourceTaskLinksDataProvider : IInspectorDataProvider
{
    public Feature Feature => Features.ProjectResources;

    public readonly IActiveTask ActiveTask;
    public readonly ISelection Selection;
    public readonly IResourceCache ResourceCache;

    public ResourceTaskLinksDataProvider(IActiveTask activeTask, ISelection selection, IResourceCache resourceCache)
    {
        ActiveTask = activeTask;
        Selection = selection;
        ResourceCache = resourceCache;
    }

    public void ProvideData(InspectorData data)
    {
        if ((int)Features.Programme.Level < 1) return;
        // Gathered is static, so it is shared by all instances and must be cleared here before
        // each pass.
        Gathered.Clear();
        foreach (var target in data.Targets)
        {
            if (target is ProgrammeResource resource)
            {
                GatherLinks(data, resource);
            }
            else if (target is ResourceTaskAssignment assignment)
            {
                GatherLinks(data, assignment.Resource);
            }
            else if (target is ResourceInstance instance)
            {
                GatherLinks(data, instance.Assignment.Resource);
            }
            else if (target is ResourceData resourceData)
            {
                GatherLinks(data, resourceData);
            }
        }
    }

    /// <summary>
    /// Holds the assignment objects already turned into links during the current ProvideData call.
    /// </summary>
    private static readonly HashSet<object> Gathered = new();
    private void GatherLinks(InspectorData data, ProgrammeResource resource)
    {
        if (resource.HasTaskAssignments)
        {
            foreach (var assignment in resource.TaskAssignments)
            {
                if (Gathered.Add(assignment))
                {
                    // Only normal assignments pass themselves as the selectable; consumable and
                    // permanent ones pass null, so their links get no select action.
                    GatherLinks(data, assignment.Task, assignment.Amount, assignment);
                }
            }
        }

        if (resource.HasConsumableTaskAssignments)
        {
            foreach (var assignment in resource.ConsumableTaskAssignments)
            {
                if (Gathered.Add(assignment))
                {
                    GatherLinks(data, assignment.Task, assignment.ConsumableResource.quantity, null);
                }
            }
        }

        if (resource.HasPermanentTaskAssignments)
        {
            foreach (var assignment in resource.PermanentTaskAssignments)
            {
                if (Gathered.Add(assignment))
                {
                    GatherLinks(data, assignment.Task, assignment.PermanentResource.allocNum, null);
                }
            }
        }
    }

    private void GatherLinks(InspectorData data, ResourceData resourceData)
    {
        // The cache is checked for freshness before the Guid lookup, and every programme resource
        // found for that Guid is gathered.
        ResourceCache.AssertIsUpToDate();
        foreach (var resource in ResourceCache.TryGetResource(resourceData.Guid).ProgrammeResources)
        {
            GatherLinks(data, resource);
        }
    }

    private void GatherLinks(InspectorData data, ProgrammeTask task, double count, ISelectable selectable)
    {
        var links = data.GetOrCreate<TaskLinkList>().Value;
        // A null selectable gives a null action, which leaves the link with nothing to select.
        var onSelectLinkedObjects = selectable != null ? OnSelectLinkedObjects : (UnityAction)null;
        // The count is formatted with "0.#", so 3.0 shows as "3" and 1.24 as "1.2".
        links.Add(new TaskLinkData(task, count.ToString("0.#"), () => ActiveTask.Value = task, onSelectLinkedObjects));

        void OnSelectLinkedObjects() => Selection.SetContents(selectable);
    }
}
