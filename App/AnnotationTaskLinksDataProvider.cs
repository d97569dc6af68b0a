/*
 * Builds the "Tasks" inspector list for a selected annotation. ProvideData finds the first
 * AnnotationPC among the targets, and GatherLinks turns each of its task ids that resolves in the
 * current programme's TaskMap into a sorted TaskLinkData. The closure kept in _updateAction lets
 * later Annotations.OnUpdated events rebuild those links in place and raise the list's change
 * event. Each ProvideData call clears that closure first, so updates only reach the most recent
 * inspection.
 */
using System;
using UnityEngine.Events;
using VALVIDEX.Controller;
using Deets;
using System.Collections.Generic;

public class AnnotationTaskLinksDataProvider : IInspectorDataProvider, IDisposable
{
    public Feature Feature => Features.Annotations;

    public readonly IAnnotations Annotations;
    public readonly IActiveTask ActiveTask;
    public readonly ISelection Selection;
    public readonly IProgrammeDataController ProgrammeDataController;

    public AnnotationTaskLinksDataProvider(IAnnotations annotations, IActiveTask activeTask, ISelection selection, IProgrammeDataController programmeDataController)
    {
        Annotations = annotations;
        ActiveTask = activeTask;
        Selection = selection;
        ProgrammeDataController = programmeDataController;
        // The subscription lives until Dispose removes it, so Dispose must run before this
        // provider is dropped.
        Annotations.OnUpdated += OnUpdated;
    }

    public void Dispose()
    {
        _updateAction = null;
        Annotations.OnUpdated -= OnUpdated;
    }

    private void OnUpdated(AnnotationPC annotation)
    {
        _updateAction?.Invoke();
    }

    private Action _updateAction;

    public void ProvideData(InspectorData data)
    {
        _updateAction = null;
        // _updateAction is already null here, so an early return also stops updates to a
        // previously inspected annotation.
        if (ProgrammeDataController.CurrentProgramme == null || (int)Features.Programme.Level < 1) return;
        foreach (var target in data.Targets)
        {
            if (target is AnnotationPC annotation)
            {
                GatherLinks(data, annotation);
                // Only the first annotation target gets links, even when several are selected.
                break;
            }
        }
    }

    private void GatherLinks(InspectorData data, AnnotationPC annotation)
    {
        List<TaskLinkData> links = new();
        var eventfulLinks = data.GetOrCreate<TaskLinkList>();

        _updateAction = () =>
        {
            UpdateAction();
            eventfulLinks.InvokeOnValueChanged();
        };
        UpdateAction();

        void UpdateAction()
        {
            // Only the entries this closure added last time are removed, so links from other
            // providers in the same TaskLinkList stay.
            foreach (var link in links)
            {
                eventfulLinks.Value.Remove(link);
            }
            links.Clear();
            foreach (var id in annotation.taskIds)
            {
                if (TryCreateLink(annotation, id, out var link))
                {
                    links.Add(link);
                }
            }
            links.Sort();
            eventfulLinks.Value.AddRange(links);
        }
    }

    private bool TryCreateLink(AnnotationPC annotation, int taskId, out TaskLinkData link)
    {
        if (!ProgrammeDataController.CurrentProgramme.TaskMap.TryGetValue(taskId, out var task))
        {
            // Ids with no task in TaskMap produce no link and are skipped.
            link = default;
            return false;
        }

        // The text is always "1" because each link stands for this single annotation, and the
        // second action reselects that annotation.
        link = new TaskLinkData(task, "1", OnClickLink, () => Selection.SetContents(annotation));
        return true;

        void OnClickLink() => ActiveTask.Value = task;
    }
}
