/*
 * Defines sequence event payloads. Create and clone share a name through SequenceCreateDataBase,
 * and clone adds the source GUID, while rename and remove act on the sequence itself. Keyframe
 * events derive from SequenceKeyframeEventData, which stores the keyframe DateTime and builds a
 * key from project id, event type, object id, event path and that time, so each keyframe time and
 * kind gets its own key. Transform and project-time keyframes carry values, while their remove
 * counterparts carry only the time that identifies the keyframe.
 */
using System;
using Newtonsoft.Json;

namespace Quanovia.Runtime.Common
{

public abstract class SequenceEventData : IEventData
{
    public const string Type = "sequence";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Sequences;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string New                 = "new";
        public const string Clone               = "clone";
        public const string Rename              = "rename";
        public const string Remove              = "remove";
        public const string Transform           = "transform";
        public const string TransformRemove     = "transformremove";
        public const string ProjectTime         = "projecttime";
        public const string ProjectTimeRemove   = "projecttimeremove";
    }
}

public abstract class SequenceCreateDataBase : SequenceEventData
{
    public string name;

    public SequenceCreateDataBase() {} // Parameterless constructor for serialization

    public SequenceCreateDataBase(string name)
    {
        this.name = name;
    }
}

public abstract class SequenceKeyframeEventData : SequenceEventData, IEventData
{
    /// <summary>
    /// Serialized as a field of every keyframe payload, in addition to appearing in the key built
    /// below.
    /// </summary>
    public DateTime DateTime;
    
    public SequenceKeyframeEventData() {} // Parameterless constructor for serialization
    
    public SequenceKeyframeEventData(DateTime dateTime)
    {
        DateTime = dateTime;
    }
    
    public static string DateToString(DateTime dateTime)
    {
        // The "s" sortable pattern is yyyy-MM-ddTHH:mm:ss in the invariant culture; fractional
        // seconds and any time-zone or Kind information are dropped, so two times within the same
        // second give the same string.
        return dateTime.ToString(format:"s");
    }

    public string BuildKey(string projectId, string objectId)
    {
        // Because the time is part of the key, setting a transform at two different seconds yields
        // two keys, while two events with the same path in the same second share one key.
        return IEventExtensions.Join(new[] { projectId, EventType, objectId, EventPath, DateToString(DateTime) });
    }
}

public class SequenceCreateData : SequenceCreateDataBase
{
    public override string          EventPath => Paths.New;
    
    public SequenceCreateData() {}

    public SequenceCreateData(string name)
        : base(name) {}
}

public class SequenceCloneData : SequenceCreateDataBase
{
    /// <summary>
    /// Identifies the sequence to copy; the class stores it as given without checking it.
    /// </summary>
    public string                   sourceGuid;

    public override string          EventPath => Paths.Clone;
    
    public SequenceCloneData() {} // Parameterless constructor for serialization

    public SequenceCloneData(string name, string sourceGuid)
        : base(name)
    {
        this.sourceGuid = sourceGuid;
    }
}

public class SequenceRenameData : SequenceEventData
{
    public string name;
    
    public override string          EventPath => Paths.Rename;
    
    public SequenceRenameData() {} // Parameterless constructor for serialization

    public SequenceRenameData(string name)
    {
        this.name = name;
    }
}

/// <summary>
/// Has no fields, so the event path alone signals removal.
/// </summary>
public class SequenceRemoveData : SequenceEventData
{
    public override string      EventPath => Paths.Remove;
}

// ========================================================================
// Keyframes
public class SequenceTransformData : SequenceKeyframeEventData
{
    public VbTransform Transform;
    
    public override string      EventPath => Paths.Transform;
    
    public SequenceTransformData() {} // Parameterless constructor for serialization

    public SequenceTransformData(DateTime dateTime, VbTransform transform)
        : base(dateTime)
    {
        Transform = transform;
    }
}

public class SequenceTransformRemoveData : SequenceKeyframeEventData
{
    public override string      EventPath => Paths.TransformRemove;
    
    public SequenceTransformRemoveData() {} // Parameterless constructor for serialization

    public SequenceTransformRemoveData(DateTime dateTime)
        : base(dateTime)
    {
    }
}

public class SequenceProjectTimeData : SequenceKeyframeEventData
{
    /// <summary>
    /// Distinct from the inherited DateTime: DateTime places the keyframe and goes into the key,
    /// while ProjectTime is the value carried for that keyframe.
    /// </summary>
    public DateTime ProjectTime;
    
    public override string      EventPath => Paths.ProjectTime;
    
    public SequenceProjectTimeData() {} // Parameterless constructor for serialization

    public SequenceProjectTimeData(DateTime dateTime, DateTime projectTime)
        : base(dateTime)
    {
        ProjectTime = projectTime;
    }
}

public class SequenceProjectTimeRemoveData : SequenceKeyframeEventData
{
    public override string      EventPath => Paths.ProjectTimeRemove;
    
    public SequenceProjectTimeRemoveData() {} // Parameterless constructor for serialization

    public SequenceProjectTimeRemoveData(DateTime dateTime) : base(dateTime)
    {
    }
}

}
