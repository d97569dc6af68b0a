/*
 * Holds key frame set assignments for one resource instance on a task. The abstract base adds the
 * instance index and key frame data to ProgrammeTaskResourceData and is shared with the batch
 * event. This single-set event still reports its path and base key, but BuildKey throws, so it
 * cannot be keyed for sending.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Base class for ProgrammeTaskResourceAssignKeyFrameSetData and ProgrammeTaskResourceAssignKeyFrameSetBatchData
/// </summary>
public abstract class ProgrammeTaskResourceAssignKeyFrameSetDataBase : ProgrammeTaskResourceData
{
    /// <summary>
    /// Selects which instance of the assigned resource the key frames belong to.
    /// </summary>
    public int InstanceIndex;

    public KeyFrameSet.Data KeyFrameSetData;
}

public class ProgrammeTaskResourceAssignKeyFrameSetData : ProgrammeTaskResourceAssignKeyFrameSetDataBase, IEventData
{
    public override string EventPath => ProgrammeEventData.Paths.Assign;

    /// <summary>
    /// Same segments as the batch event's base key, minus the batch segment.
    /// </summary>
    public override string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Task, ProgrammeEventData.Paths.Resource, ProgrammeEventData.Paths.Instance, EventPath);

    // This has been replaced with ProgrammeTaskResourceAssignKeyFrameSetBatchData (because we need to support batching)
    public string BuildKey(string projectId, string objectId) => throw new NotImplementedException("This event has been deprecated and should no longer be sent.\nYou should not be sending any ProgrammeTaskResourceAssignKeyFrameSetData events.\nYou should be sending ProgrammeTaskResourceAssignKeyFrameSetBatchData events instead.");
}
