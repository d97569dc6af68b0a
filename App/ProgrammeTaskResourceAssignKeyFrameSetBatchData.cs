/// <summary>
/// Assigns a key frame set to one resource instance on a task, covering a batch of IDs. Its key
/// adds the task, resource, instance index and a batch segment of start and size, e.g. BatchIdStart
/// 40 with BatchSize 20 gives "40-20", so batches of one instance get distinct keys.
/// </summary>
public class ProgrammeTaskResourceAssignKeyFrameSetBatchData : ProgrammeTaskResourceAssignKeyFrameSetDataBase, IEventData
{
    public int BatchIdStart;
    public int BatchSize;

    public override string EventPath => ProgrammeEventData.Paths.Assign;

    public override string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Task, ProgrammeEventData.Paths.Resource, ProgrammeEventData.Paths.Instance, ProgrammeEventData.Paths.Batch, EventPath);

    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Task, TaskId, ProgrammeEventData.Paths.Resource, ResourceId, ProgrammeEventData.Paths.Instance, InstanceIndex, ProgrammeEventData.Paths.Batch, $"{BatchIdStart}-{BatchSize}", EventPath });
}
