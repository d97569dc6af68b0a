/*
 * Event data that edits an existing task found by UniqueId in the programme's TaskMap. Reference
 * fields are optional: null leaves the parent, task code or PDS fields as they are, while name,
 * start and end are always written. A negative parent ID detaches the task to the root with the
 * default calendar; a found, different parent moves it and takes that parent's calendar; an
 * unknown parent logs a warning and keeps the old one. The old parent comes back through
 * parentEditTask only when it changed. The duration text is then recomputed on the task's current
 * calendar, just as CreateTask does.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using Newtonsoft.Json;

public class ProgrammeTaskEditData : ProgrammeTaskEventData
{
    /// <summary>
    /// JsonIgnore keeps this flag out of the payload, so a deserialized edit always has it false.
    /// </summary>
    [JsonIgnore]
    public bool TrimKeyFrames;

    public Reference<int> ParentTaskId;
    public Reference<string> UniqueTaskId;
    public int UniqueId;

    public string TaskName;
    public WrappedDateTime TaskStartDate;
    public WrappedDateTime TaskEndDate;
    public Reference<Dictionary<string, string>> PdsFields;

    public ProgrammeTaskEditData()
    { }

    public ProgrammeTaskEditData(bool trimKeyFrames, Reference<int> parentTaskId, Reference<string> uniqueTaskId, int uniqueId, string taskName, WrappedDateTime taskStartDate, WrappedDateTime taskEndDate, Reference<Dictionary<string, string>> pdsFields)
    {
        TrimKeyFrames = trimKeyFrames;
        ParentTaskId = parentTaskId;
        UniqueTaskId = uniqueTaskId;
        UniqueId = uniqueId;
        TaskName = taskName;
        TaskStartDate = taskStartDate;
        TaskEndDate = taskEndDate;
        PdsFields = pdsFields;
    }

    public override string EventPath => Paths.Edit;

    protected override int TaskIdKey => UniqueId;

    public bool EditTask(Programme programme, out ProgrammeTask editTask, out ProgrammeTask parentEditTask)
    {
        parentEditTask = null;
        // An unknown UniqueId returns false and leaves editTask null.
        if (programme.TaskMap.TryGetValue(UniqueId, out editTask) == false)
            return false;

        if (ParentTaskId != null)
        {
            if (ParentTaskId < 0)
            {
                parentEditTask = editTask.ParentTask;
                parentEditTask?.ChildTasks.Remove(editTask);
                editTask.ParentTask = null;
                editTask.Calendar = programme.DefaultCalendar;
            }
            else
            {
                if (programme.TaskMap.TryGetValue(ParentTaskId, out var newParentTask))
                {
                    // Re-parenting under the current parent changes nothing and leaves
                    // parentEditTask null.
                    if (editTask.ParentTask != newParentTask)
                    {
                        parentEditTask = editTask.ParentTask;
                        parentEditTask?.ChildTasks.Remove(editTask);
                        editTask.ParentTask = newParentTask;
                        newParentTask.ChildTasks.Add(editTask);
                        editTask.Calendar = newParentTask.Calendar;
                    }
                }
                else
                {
                    // The edit still goes on and returns true; only the parent change is skipped.
                    Log.Warning($"'{editTask.Name}' cannot be parented under task ID {ParentTaskId}, parent task not found.");
                }
            }
        }

        if (UniqueTaskId != null)
        {
            editTask.UniqueTaskId = UniqueTaskId;
        }

        // Always overwritten, so a caller changing only one field must resend the current name and
        // dates.
        editTask.Name = TaskName;
        editTask.StartDateTime = TaskStartDate;
        editTask.FinishDateTime = TaskEndDate;

        if (PdsFields != null)
        {
            editTask.PdsFields = PdsFields;
        }

        // Recomputed after any parent change, so a moved task is measured on its new calendar.
        var seconds = editTask.Calendar.GetTotalWorkSecondsForPeriod(editTask.StartDateTime, editTask.FinishDateTime);
        var ts = TimeSpan.FromSeconds(seconds);
        var days = $@"{ts:d\d\h\h\m\m}";

        editTask.DurationText = editTask.IsRootTask ? days : $"{seconds / 3600.0:f1}h";

        return true;
    }
}
