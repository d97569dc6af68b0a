/*
 * Turns task timeline item events into programme data operations. Renames are sent as rename data,
 * deletes go to the delete controller, moves open a confirmation popup, and popup requests show or
 * hide task details. A move edits the task only when Edit is pressed; Cancel resets the item
 * instead. Dispose removes the subscriptions and also sets IsEditingTasks to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;

public class TaskTimelineItemEventController : IDisposable
{
    // Entities:
    public readonly ITaskTimelineItems TaskTimelineItems;

    // Controllers:
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly ITimelinePopup TimelinePopup;
    public readonly ITaskDeleteController TaskDeleteController;

    public readonly ITaskTimelineSettings TaskTimelineSettings;

    // Constructors:
    public TaskTimelineItemEventController(ITaskTimelineItems taskTimelineItems, IProgrammeDataController programmeDataController, ITimelinePopup timelinePopup, ITaskDeleteController taskDeleteController, ITaskTimelineSettings taskTimelineSettings)
    {
        // Simple Assignment:
        TaskTimelineItems = taskTimelineItems;
        ProgrammeDataController = programmeDataController;
        TimelinePopup = timelinePopup;
        TaskDeleteController = taskDeleteController;

        // Subscriptions:
        TaskTimelineItems.OnRename += OnRename;
        TaskTimelineItems.OnDelete += OnDelete;
        TaskTimelineItems.OnTaskMoved += MoveTask;
        TaskTimelineItems.OnShowPopup += ShowPopup;

        TaskTimelineSettings = taskTimelineSettings;
    }

    public void Dispose()
    {
        // Subscriptions:
        TaskTimelineItems.OnRename -= OnRename;
        TaskTimelineItems.OnDelete -= OnDelete;
        TaskTimelineItems.OnTaskMoved -= MoveTask;
        TaskTimelineItems.OnShowPopup -= ShowPopup;

        TaskTimelineSettings.IsEditingTasks.Value = false;
    }

    // Event Handlers:
    private void OnRename(ProgrammeTask task, string input)
    {
        ProgrammeTaskRenameData data = new()
        {
            UniqueId = task.UniqueId,
            Name = input
        };

        ProgrammeDataController.RenameTask(data);
    }

    /// <summary>
    /// RequestDelete is called through the IDeleteHandler&lt;ProgrammeTask&gt; interface; the cast
    /// throws if the controller does not implement it.
    /// </summary>
    private void OnDelete(ProgrammeTask task) => ((IDeleteHandler<ProgrammeTask>)TaskDeleteController).RequestDelete(task);

    private void MoveTask(ProgrammeTask task, DateTime start, DateTime finish, bool trimMode)
    {
        // Dates are trimmed and lengthened before the popup opens, so Edit sends these adjusted
        // values.
        TaskUtils.TrimDates(ref start, ref finish);
        TaskUtils.EnsureMinimumDuration(start, ref finish);

        IUserInputView userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Edit Task Dates?";

        // The child names field is added only when the task has children.
        if (task.ChildTasks.Count > 0)
            userInputView.AddMultiLineTextField("Child Tasks:").Set(task.ChildTasks.Select(child => child.Name).ToArray());

        userInputView.AddButton("Edit", EditTask);
        userInputView.AddCancelButton("Cancel", Cancel);

        void EditTask()
        {
            // The parent id falls back to -1 for a top-level task. The task's other current fields
            // are carried over, with the new dates and trimMode passed through.
            ProgrammeTaskEditData editData = new(
                trimMode,
                new Reference<int>(task.ParentTask?.UniqueId ?? -1),
                new Reference<string>(task.UniqueTaskId),
                task.UniqueId,
                task.Name,
                start,
                finish,
                new Reference<Dictionary<string, string>>(task.PdsFields));

            ProgrammeDataController.EditTask(editData);
        }

        // Cancel sends no edit and resets the item through TaskTimelineItems.
        void Cancel() => TaskTimelineItems.ResetItem(task);
    }

    private void ShowPopup(ProgrammeTask task, RectTransform rect, bool isOn)
    {
        if (isOn)
            TimelinePopup.Show(task.Name, task.UniqueTaskId, GetDisplayInfo(task), task.Colour(), rect);
        else
            TimelinePopup.Hide();
    }

    /// <summary>
    /// Gives the start and finish as short dates joined by " - ", then DurationText on a new line;
    /// a null date contributes nothing.
    /// </summary>
    private static string GetDisplayInfo(ProgrammeTask task) => task.StartDateTime?.ToString("d") + " - " + task.FinishDateTime?.ToString("d") + "\n" + task.DurationText;
}
