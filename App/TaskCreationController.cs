/*
 * Creates top-level tasks and sub-tasks through the programme data controller, then focuses the
 * new task once its timeline row appears. The id returned by creation stays in _createdTaskID
 * until an added item with that id arrives; that item triggers FocusTask and clears the id. A
 * change of active task also clears it, which drops a pending focus. Dispose removes the three
 * subscriptions made in the constructor.
 */
using System;
using VALVIDEX.Controller;

public class TaskCreationController : ITaskCreationController, IDisposable
{
    // Controllers:
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly ITaskTimelineRowsController TaskTimelineRowsController;

    // Entities:
    public readonly IActiveTask ActiveTask;
    public readonly ITaskTimelineItems TaskTimelineItems;

    /// <summary>
    /// -1 means no creation is waiting for focus.
    /// </summary>
    private int _createdTaskID = -1;

    public TaskCreationController(
        IProgrammeDataController programmeDataController,
        ITaskTimelineRowsController taskTimelineRowsController,
        IActiveTask activeTask,
        ITaskTimelineItems taskTimelineItems)
    {
        ProgrammeDataController = programmeDataController;
        TaskTimelineRowsController = taskTimelineRowsController;

        ActiveTask = activeTask;
        TaskTimelineItems = taskTimelineItems;

        ActiveTask.OnValueChanged += OnSelectionChanged;
        TaskTimelineItems.OnItemAdded += OnTaskRowAdded;
        TaskTimelineItems.OnCreateSubTask += CreateSubTask;
    }

    public void Dispose()
    {
        ActiveTask.OnValueChanged -= OnSelectionChanged;
        TaskTimelineItems.OnItemAdded -= OnTaskRowAdded;
        TaskTimelineItems.OnCreateSubTask -= CreateSubTask;
    }

    public void CreateTask(DateTime startDate, DateTime finishDate)
    {
        TaskUtils.TrimDates(ref startDate, ref finishDate);
        // Trimming runs first so the minimum duration is measured on the trimmed dates.
        TaskUtils.EnsureMinimumDuration(startDate, ref finishDate);

        ProgrammeTaskCreateData data = new ProgrammeTaskCreateData(null, null, "New Task", startDate, finishDate);
        _createdTaskID = ProgrammeDataController.CreateTask(data, null, null);
    }

    private void CreateSubTask(ProgrammeTask task, DateTime startDate, DateTime finishDate)
    {
        // The sub-task's dates are clamped to the parent's span before trimming; for example, a
        // start before the parent's start becomes the parent's start.
        if (startDate < (DateTime)task.StartDateTime)
            startDate = (DateTime)task.StartDateTime;

        if (finishDate > (DateTime)task.FinishDateTime)
            finishDate = (DateTime)task.FinishDateTime;

        TaskUtils.TrimDates(ref startDate, ref finishDate);
        TaskUtils.EnsureMinimumDuration(startDate, ref finishDate);

        ProgrammeTaskCreateData data = new ProgrammeTaskCreateData(task, null, "Sub Task " + task.Name, startDate, finishDate);
        _createdTaskID = ProgrammeDataController.CreateTask(data, null, null);
    }

    private void OnTaskRowAdded(System.Collections.Generic.KeyValuePair<ProgrammeTask, TaskTimelineItem> newTaskItem)
    {
        // Rows added for other tasks are ignored.
        if (newTaskItem.Key.UniqueId != _createdTaskID)
            return;

        TaskTimelineRowsController.FocusTask(newTaskItem.Key);
        _createdTaskID = -1;
    }

    private void OnSelectionChanged() => _createdTaskID = -1;
}
