/*
 * Builds task link entries for the inspector from the project objects among the inspected targets,
 * and rebuilds them when the sub-selection changes. ProvideData keeps the inspector data, walks
 * each object's task-to-link-set map through the GatherLinks overloads, and adds one TaskLinkData
 * per link set to a shared TaskLinkList. Link sets are kept only if they fall inside the object's
 * current sub-selection. Each entry carries two actions: one makes its task active, the other
 * selects the object and its linked instances. Dispose removes the sub-selection handler.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Provides links to tasks from the selected IProjectObject
/// </summary>
public class ProjectObjectTaskLinksDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly IActiveTask ActiveTask;
    public readonly ISelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly IProjectObjectTaskLinks ProjectObjectTaskLinks;

    private InspectorData _data;

    public Feature Feature => Features.BIM;

    public ProjectObjectTaskLinksDataProvider(IActiveTask activeTask, ISelection selection, ISubSelection subSelection, IProjectObjectTaskLinks projectObjectTaskLinks)
    {
        ActiveTask = activeTask;
        Selection = selection;
        SubSelection = subSelection;
        ProjectObjectTaskLinks = projectObjectTaskLinks;
    }

    public void Dispose()
    {
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
    }

    private void OnSubSelectionChanged(ObjectSubSelection subSelection)
    {
        // A null _data means the last ProvideData call found no project object, so there is
        // nothing to rebuild.
        if(_data == null) return;

        // The list is emptied before ProvideData refills it, and listeners are notified once after
        // the refill instead of on every add.
        if (_data.TryGet(out EventfulValue<TaskLinkList> list))
            list.Value.Clear();
        
        ProvideData(_data);
        list?.InvokeOnValueChanged();
    }

    public void ProvideData(InspectorData data)
    {
        // Unsubscribing first keeps repeated ProvideData calls, including those from
        // OnSubSelectionChanged, from stacking handlers.
        _data = null;
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;

        foreach (object target in data.Targets)
        {
            if(!(target is IProjectObject projectObject)) continue;

            _data = data;
            GatherLinks(projectObject);
        }

        // The handler is attached only when at least one target was a project object.
        if (_data != null) SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
    }

    private void GatherLinks(IProjectObject projectObject)
    {
        if(!ProjectObjectTaskLinks.TryGetEnumerator(projectObject, out var dictEnum)) return;
        
        while (dictEnum.MoveNext())
        {
            var keyValuePair = dictEnum.Current;

            List<BimLinksSet> list = keyValuePair.Value;
            if(list == null) continue;

            foreach (BimLinksSet bimLinks in list)
            {
                GatherLinks(keyValuePair.Key, bimLinks);
            }
        }
    }

    private void GatherLinks(ProgrammeTask task, BimLinksSet links)
    {
        // Link sets whose instances lie outside the current sub-selection are left out.
        if(!NoSubSelectionOrContains(links.ProjectObject, links.LinkedInstanceList)) return;
        
        // The label is the link type name followed by the instance count; a set of 3 instances
        // gives the name plus " 3".
        string text = $"{links.Links.LinkTypeName} {links.LinkedInstanceList.Count}";
        GatherLinks(task, text, links.ProjectObject, links.LinkedInstanceList);
    }

    /// <summary>
    /// Returns true if there is no sub selection at all or if the provided ids are in the sub selection or descendant of a selected id 
    /// </summary>
    private bool NoSubSelectionOrContains(IProjectObject projectObject, IReadOnlyList<int> ids)
    {
        // With no sub-selection entry for the object, or an empty one, every link set passes.
        if (!SubSelection.TryGet(projectObject, out var subSelection) || subSelection.SelectedIds.Count == 0)
            return true;
        
        HashSet<int> recursiveSelectedIds = subSelection.RecursivelySelectedInstanceIDSet;
        
        foreach (int id in ids)
        {
            // A single linked id inside the recursive selection is enough to keep the set.
            if(recursiveSelectedIds.Contains(id)) return true;
        }
        
        return false;
    }

    private void GatherLinks(ProgrammeTask task, string text, IProjectObject projectObject, IReadOnlyList<int> linkedInstances)
    {
        TaskLinkData taskLinkData = new TaskLinkData(task, text, () =>
        {
            ActiveTask.Value = task;
        }, () =>
        {
            Selection.SetContents(projectObject);
            SubSelection.GetOrCreate(projectObject).SelectedIds.SetContents(linkedInstances, false);
        });

        // The TaskLinkList is created on the first added link.
        _data.GetOrCreate<TaskLinkList>().Value.Add(taskLinkData);
    }
}
