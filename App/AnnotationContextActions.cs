/*
 * Keeps the "Add Annotation to Task" and "Remove Annotation from Task" context actions in step
 * with the annotation selection, the active task and edits to selected annotations. Each of those
 * events only queues RefreshContextActions through DelayCall.AddUnique, so a burst of changes
 * leads to one refresh. The refresh rebuilds both actions and passes them through FeatureEnforcer.
 * It offers each action only where it would change something. Running an action rewrites the task
 * id set of each selected annotation through InvokeOnSetTasks.
 */
using System;
using System.Collections.Generic;

public class AnnotationContextActions : IDisposable
{
    public readonly IAnnotations Annotations;
    public readonly IActiveTask ActiveTask;
    public readonly IAnnotationSelection Selection;
    public readonly ISelectionContextActions ContextActions;

    NamedAction _addToTaskAction;
    NamedAction _removeFromTaskAction;


    public AnnotationContextActions(IAnnotations annotations, IActiveTask activeTask, IAnnotationSelection selection, ISelectionContextActions contextActions)
    {
        Annotations = annotations;
        ActiveTask = activeTask;
        Selection = selection;
        ContextActions = contextActions;

        Annotations.OnUpdated += OnUpdated;
        ActiveTask.OnValueChanged += OnSelectionModified;
        Selection.OnCollectionModified += OnSelectionModified;
    }

    public void Dispose()
    {
        Annotations.OnUpdated -= OnUpdated;
        ActiveTask.OnValueChanged -= OnSelectionModified;
        Selection.OnCollectionModified -= OnSelectionModified;
    }

    /// <summary>
    /// Updates to unselected annotations cannot change which actions apply, so only selected ones
    /// trigger a refresh.
    /// </summary>
    void OnUpdated(AnnotationPC annotation)
    {
        if (Selection.Contains(annotation))
        {
            OnSelectionModified();
        }
    }

    void OnSelectionModified() => DelayCall.AddUnique(RefreshContextActions);

    void RefreshContextActions()
    {
        var task = ActiveTask.Value;

        bool hasSelection = false;
        bool containsInTask = false;
        bool containsNotInTask = false;

        // With no active task or only part of the selection loaded, all three flags stay false and
        // both actions are removed.
        if (task != null && Selection.ContainsEntireSelection)
        {
            int taskId = task.UniqueId;

            // Example: two selected annotations, one holding the active task's id 7 and one not,
            // set both flags, so both actions are offered.
            foreach (var item in Selection)
            {
                var contains = item.taskIds.Contains(taskId);
                hasSelection = true;
                containsInTask |= contains;
                containsNotInTask |= !contains;
            }
        }

        // Rebuilt on each refresh and passed by ref, so each Enforce call can swap the instance
        // before it is added or removed.
        _addToTaskAction = new NamedAction("Add Annotation to Task", AddToTask);
        FeatureEnforcer.Enforce(Features.Annotations, ref _addToTaskAction);
        FeatureEnforcer.Enforce(Features.Programme, ref _addToTaskAction);

        ContextActions.AddOrRemove(hasSelection && containsNotInTask, _addToTaskAction);

        _removeFromTaskAction = new NamedAction("Remove Annotation from Task", RemoveFromTask);
        FeatureEnforcer.Enforce(Features.Annotations, ref _removeFromTaskAction);
        FeatureEnforcer.Enforce(Features.Programme, ref _removeFromTaskAction);

        ContextActions.AddOrRemove(hasSelection && containsInTask, _removeFromTaskAction);
    }

    void AddToTask()
    {
        AddOrRemoveActiveTask(add: true);
    }

    void RemoveFromTask()
    {
        AddOrRemoveActiveTask(add: false);
    }

    void AddOrRemoveActiveTask(bool add)
    {
        // Checked again when the action runs, because it may fire after the selection or task has
        // changed.
        if (!Selection.ContainsEntireSelection)
            return;

        var task = ActiveTask.Value;

        if (task == null)
            return;

        int taskId = task.UniqueId;

        foreach (var item in Selection)
        {
            var alreadyContainsTask = item.taskIds.Contains(taskId);

            // Skips items already in the wanted state: an add on an item that holds the id, or a
            // remove on one that lacks it.
            if (add == alreadyContainsTask)
                continue;

            // The edit is made on a set built from taskIds, and the whole new set is handed to
            // InvokeOnSetTasks.
            var taskIds = item.taskIds.ToSet();

            if (add)
                taskIds.Add(taskId);
            else taskIds.Remove(taskId);

            item.InvokeOnSetTasks(taskIds);
        }
    }
}
