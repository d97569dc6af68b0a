/*
 * Keeps the task selection in step with task editing, the active task and the loaded programme.
 * While editing, it fills the base selection with the active task. It clears the task selection
 * when editing stops, when no programme is loaded or when a non-task is selected. Removed tasks
 * are dropped from the base selection.
 */
using System;
using VALVIDEX.Controller;

public class SelectableTaskSelectionController : ISelectableTaskSelectionController, IDisposable
{
    public readonly ISelectableTaskSelection SelectableTaskSelection;
    public readonly IActiveTask ActiveTask;
    public readonly ITaskTimelineSettings TaskTimelineSettings;
    public readonly IProgrammeDataEventController ProgrammeDataEventController;

    public SelectableTaskSelectionController(ISelectableTaskSelection selectableTaskSelection,
        IActiveTask activeTask, ITaskTimelineSettings taskTimelineSettings,
        IProgrammeDataEventController programmeDataEventController)
    {
        SelectableTaskSelection = selectableTaskSelection;
        ActiveTask = activeTask;
        TaskTimelineSettings = taskTimelineSettings;
        ProgrammeDataEventController = programmeDataEventController;

        TaskTimelineSettings.IsEditingTasks.InvokeAndRegisterOnValueChangedTo(OnEditingTask);

        SelectableTaskSelection.Base.OnItemAdded += OnSelectionAdded;

        ActiveTask.OnValueChangedTo += SelectTask;

        ProgrammeDataEventController.OnProgrammeTaskRemoved += OnTaskRemoved;
    }

    public void Dispose()
    {
        TaskTimelineSettings.IsEditingTasks.OnValueChangedTo -= OnEditingTask;
        SelectableTaskSelection.Base.OnItemAdded -= OnSelectionAdded;
        ActiveTask.OnValueChangedTo -= SelectTask;
        ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnTaskRemoved;
    }

    private void OnEditingTask(bool isOn)
    {
        if (ProgrammeDataEventController.CurrentProgramme == null || !isOn)
        {
            // A missing programme and leaving edit mode both empty the task selection; entering
            // edit mode with a programme loaded keeps it.
            SelectableTaskSelection.Clear();
        }
    }

    private void OnSelectionAdded(ISelectable selection)
    {
        if (selection is not ProgrammeTask)
        {
            SelectableTaskSelection.Clear();
        }
    }

    public void SelectTask(ProgrammeTask task)
    {
        if (TaskTimelineSettings.IsEditingTasks.Value)
        {
            // Replaces the whole base selection with this single task. While not editing, a new
            // active task leaves the selection untouched.
            SelectableTaskSelection.Base.SetContents(task);
        }
    }

    private void OnTaskRemoved(ProgrammeTask task)
    {
        SelectableTaskSelection.Base.Remove(task);
    }
}
