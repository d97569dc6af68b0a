/*
 * Drives the manual BIM links editor. The user picks IFC instances in the sub-selection and
 * presses Add to enter edit mode; Accept then stores them on the active task as manual links
 * through an undoable assignment, and Delete does the same with null as the new value. Every
 * sub-selection change re-runs CheckCanAccept, which rebuilds the pending links from the single
 * sub-selection target and enables or disables Accept and Delete. Task changes end any edit and
 * add summary rows, and switching to another editor cancels the edit.
 */
using VALVIDEX.Controller;
using VALVIDEX.UI;
using System;
using System.Collections.Generic;

public class ManualBimLinksViewController : BimLinksViewController
{
    public readonly IProgrammeLinksEditReadyController EditReadyController;
    public readonly ISelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly IProgrammeDataController DataController;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IUndoRedo UndoRedo;

    private ProgrammeTask _task;
    private IProjectObject _projectObject;
    private TaskIfcBehaviourType _behaviourType;
    /// <summary>
    /// Pending links built from the current sub-selection, null whenever nothing can be accepted;
    /// the Save action reads this field when clicked, not when the popup opened.
    /// </summary>
    private TaskManualBimLinks _viewLinks = null;

    public ManualBimLinksViewController(
        IActiveTask activeTask,
        IBimLinksView view, 
        IProgrammeLinksEditReadyController editReadyController,
        ISelection selection, 
        ISubSelection subSelection,
        IProgrammeDataController dataController,
        IProjectObjectManager projectObjectManager,
        IProjectTimeline projectTimeline,
        IUndoRedo undoRedo)
        : base (activeTask, view)
    {
        EditReadyController = editReadyController;
        Selection = selection;
        SubSelection = subSelection;
        DataController = dataController;
        ProjectObjectManager = projectObjectManager;
        ProjectTimeline = projectTimeline;
        UndoRedo = undoRedo;

        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
        View.ManualLinksEditor.OnAdd += OnAdd;
        View.ManualLinksEditor.OnAccept += OnAccept;
        View.ManualLinksEditor.OnDelete += OnDelete;
        View.ManualLinksEditor.OnCancel += OnCancel;
        View.ManualLinksEditor.OnSelect += OnSelect;

        // Starts idle and sets the button states before any task is known, then applies a task
        // that is already active.
        EndEdit();
        OnSubSelectionChanged(null);

        if (ActiveTask.Value != null)
        {
            OnCurrentTaskChanged(activeTask.Value);
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
        View.ManualLinksEditor.OnAdd -= OnAdd;
        View.ManualLinksEditor.OnAccept -= OnAccept;
        View.ManualLinksEditor.OnDelete -= OnDelete;
        View.ManualLinksEditor.OnCancel -= OnCancel;
        View.ManualLinksEditor.OnSelect -= OnSelect;
    }

    protected override void OnCurrentTaskChanged(ProgrammeTask task)
    {
        // Edit mode survives only when the same task is reported again.
        if (task != _task)
        {
            EndEdit();
        }

        _task = task;
        View.ManualLinksEditor.CanAdd = (Features.BIM.Level == FeatureLevel.Full && _task != null);

        if (_task == null)
        {
            return;
        }

        var taskManualLinks = _task.ManualBimLinks;
        if (taskManualLinks != null)
        {
            // Select needs at least one linked instance; links with zero instances still add the
            // summary rows, with a count of 0.
            View.ManualLinksEditor.CanSelect = taskManualLinks.LinkedInstances.Count > 0;
            View.AddManualItem("Model Name", taskManualLinks.ModelName);
            View.AddManualItem("Behaviour Type", taskManualLinks.BehaviourType.ToString());
            View.AddManualItem("Instance Count", taskManualLinks.LinkedInstances.Count.ToString());
        }
        else
        {
            View.ManualLinksEditor.CanSelect = false;
        }
    }

    private void OnSubSelectionChanged(ObjectSubSelection subSelection)
    {
        CheckCanAccept();
    }

    protected override void OnEditorChanged(object editor)
    {
        // Another editor taking focus cancels the edit; events naming the manual editor itself are
        // ignored.
        if (editor == View.ManualLinksEditor)
        {
            return;
        }

        OnCancel();
    }

    private void OnAdd()
    {
        if (_task == null)
        {
            return;
        }

        if (!EditReadyController.IsEditReady())
        {
            return;
        }

        ProjectTimeline.ClampCurrentDateTime(_task);

        // Prefers the current single target. Only when there is none and the task already has
        // manual links does it select the linked model. It seeds the sub-selection with the stored
        // instances only if it was empty, so the user's own picks are kept.
        _projectObject = SubSelection.OneTarget;
        if (_projectObject == null && _task.HasManualBimLinks && ProjectObjectManager.TryFindProjectObject(_task.ManualBimLinks.ManagedModelName, out var projectObject))
        {
            _projectObject = projectObject;

            Selection.SetContents(_projectObject);
            var subSelectable = SubSelection.GetOrCreate(_projectObject);
            if (subSelectable.SelectedIds.Count == 0)
            {
                var selectionIds = _task.ManualBimLinks.GetLinkedInstances(_projectObject);
                subSelectable.SelectedIds.ApplySelection(SelectionType.Replace, selectionIds);
            }
        }

        EnterAddMode();
    }

    private void EnterAddMode()
    {
        // With no existing manual links the type defaults to LinkOnly; it is pushed to the view
        // before CheckCanAccept because the pending links take their type from the view.
        _behaviourType = _task.HasManualBimLinks ? _task.ManualBimLinks.BehaviourType : TaskIfcBehaviourType.LinkOnly;
        View.ManualLinksEditor.BehaviourType = _behaviourType;
        View.ManualLinksEditor.SetMode(true);
        CheckCanAccept();
    }

    private void OnSelect()
    {
        if (_task == null)
        {
            return;
        }

        ProjectTimeline.ClampCurrentDateTime(_task);

        if (_task.HasManualBimLinks && ProjectObjectManager.TryFindProjectObject(_task.ManualBimLinks.ManagedModelName, out var projectObject))
        {
            Selection.SetContents(projectObject);
            // If the model has no sub-selectable yet, the model is selected but none of its
            // instances are.
            if (SubSelection.TryGet(projectObject, out var subSelectable))
            {
                subSelectable.SelectedIds.ApplySelection(SelectionType.Replace, _task.ManualBimLinks.GetLinkedInstances(projectObject));
            }
        }
    }

    private void OnCancel()
    {
        EndEdit();
    }

    private void EndEdit()
    {
        View.ManualLinksEditor.SetMode(false);
    }

    private void OnDelete()
    {
        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Delete BIM Links?";
        userInputView.AddMultiLineTextField("Are you sure you want to delete these links?")
            .Set(LinksToString(_task.ManualBimLinks));
        userInputView.AddButton("Delete", () =>
        {
            // Builds a new links object from the current model name, type and instances to serve
            // as the undo value, while the new value is null.
            var undoManualLinks = new TaskManualBimLinks(
                _task.ManualBimLinks.ManagedModelName,
                _task.ManualBimLinks.BehaviourType,                
                _task.ManualBimLinks.LinkedInstances);

            AddUndoRedo(_task.UniqueId, undoManualLinks, null);

            EndEdit();
        });
        userInputView.AddCancelButton();
    }

    private void AddUndoRedo(int taskId, TaskManualBimLinks previousLinks, TaskManualBimLinks newLinks)
    {
        // Both actions capture the task id rather than the task, assign their links through the
        // data controller and report success.
        UndoRedo.Add(new UndoRedoDelegates(() =>
        {
            DataController.TaskAssignManualBimLinks(taskId, previousLinks);
            return true;
        }, () =>
        {
            DataController.TaskAssignManualBimLinks(taskId, newLinks);
            return true;
        }).Do());
    }

    private void CheckCanAccept()
    {
        _viewLinks = null;

        if (_task != null)
        {
            var projectObject = SubSelection.OneTarget;
            if (projectObject != null)
            {
                var subSelectable = SubSelection.GetOrCreate(projectObject);
                // Requires exactly one target with at least one selected instance. The ids pass
                // through the model linker's GetSaveInstanceIds, and the result forms the pending
                // links together with the target's name and the view's current type.
                if (subSelectable.RecursivelySelectedInstanceIDReadOnlyList.Count > 0)
                {
                    var idSet = new HashSet<int>(subSelectable.RecursivelySelectedInstanceIDReadOnlyList);
                    var ifcSaveIds = subSelectable.Target.ModelLinker.GetSaveInstanceIds(idSet);
                    if (idSet.Count > 0)
                    {                        
                        _viewLinks = new TaskManualBimLinks(subSelectable.Target.name, View.ManualLinksEditor.BehaviourType, ifcSaveIds);
                    }
                }
            }
        }

        // Delete is enabled whenever the task has manual links, whatever the selection.
        View.ManualLinksEditor.CanDelete = _task?.ManualBimLinks != null;
        View.ManualLinksEditor.CanAccept = _viewLinks != null;
    }

    private void OnAccept()
    {
        // Re-checks first so that a stale Accept state cannot open the popup.
        CheckCanAccept();

        if (!View.ManualLinksEditor.CanAccept)
        {
            return;
        }

        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Save BIM Links?";
        userInputView.AddMultiLineTextField("Old Links")
            .Set(LinksToString(_task.ManualBimLinks));
        userInputView.AddMultiLineTextField("New Links")
            .Set(LinksToString(_viewLinks));
        userInputView.AddButton("Save", () =>
        {
            var existingLinks = _task.ManualBimLinks;
            // A task without links stores null as the undo value, so undo assigns null back.
            var undoManualLinks = (existingLinks == null) ? null : new TaskManualBimLinks(
                existingLinks.ManagedModelName,
                existingLinks.BehaviourType,
                existingLinks.LinkedInstances);

            AddUndoRedo(_task.UniqueId, undoManualLinks, _viewLinks);

            View.ManualLinksEditor.CanSelect = _viewLinks != null && _viewLinks.LinkedInstances.Count > 0;
            EndEdit();
        });

        userInputView.AddCancelButton();
    }

    private string LinksToString(TaskManualBimLinks links)
    {
        // Produces "- N - " followed by the managed name's ExtensionlessVersionless, e.g. "- 12 -
        // " plus that name for 12 instances; null links, an empty ModelName or no instances give
        // "- None".
        if (links == null || string.IsNullOrEmpty(links.ModelName) || links.LinkedInstances.IsNullOrEmpty())
        {
            return "- None";
        }
        var sb = ObjectPool.AcquireStringBuilder();
        sb.Append("- ").Append(links.LinkedInstances.Count).Append(" - ").Append(links.ManagedModelName.ExtensionlessVersionless);
        return ObjectPool.ReleaseToString(sb);
    }
}
