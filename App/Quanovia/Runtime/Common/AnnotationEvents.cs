/*
 * Defines the annotation event payloads. Every class takes the annotation type and feature from
 * the abstract base and picks its own sub-path, so type and path together name the operation, and
 * the public fields form the serialized body. The three base properties are marked JsonIgnore, so
 * only the fields travel in JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanovia.Runtime.Common
{

public abstract class AnnotationEventData : IEventData
{
    public const string Type = "annotation";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Annotations;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string New = "new";
        public const string Update = "update";
        public const string SetTasks = "set-tasks";
        public const string Transform = "transform";
        public const string Remove = "remove";
    }
}

public class AnnotationCreateData : AnnotationEventData
{
    public string              title;
    public string              description;
    public float               fontSize;
    public VBColor32           color;
    public int                 taskId;
    public VbPosition          vbPosition;
    public bool                isScreenspace;

    public override string EventPath => Paths.New;
}

/// <summary>
/// Carries exactly the create fields and differs only in path, so an update sends the full field
/// set again.
/// </summary>
public class AnnotationUpdateData : AnnotationCreateData
{
    public override string EventPath => Paths.Update;
}

public class AnnotationSetTasksData : AnnotationEventData
{
    public HashSet<int> taskIds;

    public override string EventPath => Paths.SetTasks;
}

public class AnnotationTransformData : AnnotationEventData
{
    public VbPosition       vbPosition;
    public VbVector3        boardOffset;

    public override string EventPath => Paths.Transform;

    public AnnotationTransformData() {} // Parameterless constructor for serialization

    public AnnotationTransformData(VbPosition anchorPos, VbVector3 boardOffset)
    {
        vbPosition = anchorPos;
        this.boardOffset = boardOffset;
    }
}

/// <summary>
/// Has no fields, so its serialized body is an empty object and the event path alone signals
/// removal.
/// </summary>
public class AnnotationRemoveData : AnnotationEventData
{
    public override string EventPath => Paths.Remove;
}

}
