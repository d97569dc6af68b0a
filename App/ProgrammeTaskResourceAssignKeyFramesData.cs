/*
 * Assigns key frames to several instances of a task's resource at once, holding instance indices
 * and key frame sets in two lists under the "keyframe" path. Its base key can still be formed, but
 * BuildKey throws, so the event cannot be keyed for sending.
 */
using System;
using System.Collections.Generic;

public class ProgrammeTaskResourceAssignKeyFramesData : ProgrammeTaskResourceData, IEventData
{
    public List<int> InstanceIndices;
    public List<KeyFrameSet> KeyFrameSets;

    public override string EventPath => ProgrammeEventData.Paths.KeyFrame;

    public override string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Task, ProgrammeEventData.Paths.Resource, EventPath);

    // This has been replaced with ProgrammeTaskResourceAssignKeyFrameSetBatchData (because we need to support batching)
    public string BuildKey(string projectId, string objectId) => throw new NotImplementedException("This event has been deprecated and should no longer be sent.\nYou should not be sending any ProgrammeTaskResourceAssignKeyFramesData events.\nYou should be sending ProgrammeTaskResourceAssignKeyFrameSetBatchData events instead.");
}
