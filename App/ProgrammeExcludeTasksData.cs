/*
 * Event data excluding a list of tasks; BuildKey uses "any" in place of a task ID, so the
 * inherited TaskIdKey is never read and throws if it is.
 */
using System;
using System.Collections.Generic;

public class ProgrammeExcludeTasksData : ProgrammeTaskEventData
{
    public override string EventPath => ProgrammeEventData.Paths.Exclude;

    protected override int TaskIdKey => throw new NotSupportedException();

    public override string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(projectId, EventType, objectId, ProgrammeEventData.Paths.Task, "any", EventPath);

    public List<int> TaskIdList = new List<int>();
}
