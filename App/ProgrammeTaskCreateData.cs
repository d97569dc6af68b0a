/*
 * Event data for a new programme task and the code that turns it into a ProgrammeTask. CreateTask
 * links the task under its parent when the parent ID is in the programme's TaskMap, inheriting
 * that parent's calendar, and otherwise gives it the programme's default calendar. It then copies
 * the fields, computes working seconds on that calendar for the duration text, and registers the
 * task in TaskMap and Tasks. A duplicate UniqueId is rejected after the fact: the parent link is
 * undone and null returned.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public class ProgrammeTaskCreateData : ProgrammeTaskEventData
{
    /// <summary>
    /// int.MinValue marks an ID that was never set, both for UniqueId and for a missing parent.
    /// </summary>
    public const int NoId = int.MinValue;

    public bool HasNoId => UniqueId == NoId;

    public int ParentTaskId;
    public int UniqueId = NoId;

    public string UniqueTaskId;
    public string Name;

    public WrappedDateTime StartDateTime;
    public WrappedDateTime FinishDateTime;
    public Dictionary<string, string> PdsFields;

    public override string EventPath => Paths.New;

    protected override int TaskIdKey => UniqueId;

    public ProgrammeTaskCreateData()
    { }

    public ProgrammeTaskCreateData(ProgrammeTask parentTask, string uniqueTaskId, string name, DateTime startDateTime, DateTime finishDateTime)
        : this(parentTask?.UniqueId ?? NoId, NoId, uniqueTaskId, name, startDateTime, finishDateTime, null)
    { }

    public ProgrammeTaskCreateData(int parentTaskId, int uniqueId, string uniqueTaskId, string name, DateTime startDateTime, DateTime finishDateTime, Dictionary<string, string> pdsFields)
    {
        ParentTaskId = parentTaskId;
        UniqueId = uniqueId;
        UniqueTaskId = uniqueTaskId;
        Name = name;
        StartDateTime = startDateTime;
        FinishDateTime = finishDateTime;
        PdsFields = pdsFields;
    }

    public ProgrammeTask CreateTask(Programme programme)
    {
        ProgrammeTask rtn = new ProgrammeTask();

        rtn.Programme = programme;

        // The parent must already be in TaskMap; tasks whose parent arrives later are created as
        // roots.
        if (programme.TaskMap.TryGetValue(ParentTaskId, out var parentTask))
        {
            rtn.ParentTask = parentTask;
            parentTask.ChildTasks.Add(rtn);
            rtn.Calendar = parentTask.Calendar;
        }
        else
        {
            rtn.Calendar = programme.DefaultCalendar;
        }

        rtn.UniqueId = UniqueId;
        rtn.UniqueTaskId = UniqueTaskId;
        rtn.Name = Name;
        rtn.StartDateTime = StartDateTime;
        rtn.FinishDateTime = FinishDateTime;
        rtn.HasDuration = DateTimePeriodExtensions.HasDuration(rtn, 5d);
        rtn.PdsFields = PdsFields;

        // Working seconds come from the calendar chosen above, so a child task is measured on its
        // parent's calendar.
        var seconds = rtn.Calendar.GetTotalWorkSecondsForPeriod(rtn.StartDateTime, rtn.FinishDateTime);
        var ts = TimeSpan.FromSeconds(seconds);
        var days = $@"{ts:d\d\h\h\m\m}";

        // Non-root tasks show hours to one decimal, e.g. 27000 seconds gives "7.5h"; root tasks
        // use the TimeSpan custom format.
        rtn.DurationText = rtn.IsRootTask ? days : $"{seconds / 3600.0:f1}h";
        rtn.IsCreated = true;

        // On a duplicate the child link made earlier is removed and the task is not added to
        // Tasks, so nothing of it stays in the programme.
        if (programme.TaskMap.TryAdd(UniqueId, rtn) == false)
        {
            Log.Warning($"Task with UniqueId: {UniqueId} already exists with " +
                        $"Task: {programme.TaskMap[UniqueId].Name}. Task: {rtn.Name} skipped.");
            parentTask?.ChildTasks.Remove(rtn);
            return null;
        }

        programme.Tasks.Add(rtn);

        return rtn;
    }
}
