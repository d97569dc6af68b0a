/// <summary>
/// Removes the key frame set of one resource instance on a task. Its key joins the task ID,
/// resource ID and instance index, so each instance of an assignment gets its own key.
/// </summary>
public class ProgrammeTaskResourceRemoveKeyFrameSetData : ProgrammeTaskResourceData, IEventData
{
    public int InstanceIndex;

    public override string EventPath => ProgrammeEventData.Paths.Remove;

    public override string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Task, ProgrammeEventData.Paths.Resource, ProgrammeEventData.Paths.Instance, EventPath);

    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Task, TaskId, ProgrammeEventData.Paths.Resource, ResourceId, ProgrammeEventData.Paths.Instance, InstanceIndex, EventPath });
}
