/*
 * Base for task events, keying each one by the task ID a subclass supplies through TaskIdKey,
 * placed between the "task" segment and the event path.
 */
using Newtonsoft.Json;

public abstract class ProgrammeTaskEventData : ProgrammeEventData, IEventData
{
    [JsonIgnore]
    protected abstract int TaskIdKey { get; }

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Task, EventPath);

    public virtual string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Task, TaskIdKey, EventPath });
}
