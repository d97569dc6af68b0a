/*
 * Defines path event payloads. PathEditShapeData holds the geometry: transform, points, width, and
 * the closed, reversed and curved flags. PathCreateData extends it with name, colour and task ids,
 * so a create event carries everything an edit-shape event does plus those properties.
 * PathEditData changes properties and a speed limit without geometry, and PathRemoveData carries a
 * removal flag. PathTransformData comes from BaseTransformData, with the path type, feature and
 * path set by override.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanovia.Runtime.Common
{

public abstract class PathEventData : IEventData
{
    public const string Type = "path";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Shapes;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string New                = "new";
        public const string Edit               = "edit";
        public const string EditShape          = "editshape";
        public const string Remove             = "remove";
        public const string Transform          = "transform";
    }
}

public class PathEditShapeData : PathEventData
{
    public VbTransform          Transform;
    public List<VbVector3>      Positions;   // Keep it in world space
    public float                Width;
    public bool                 IsClosed;
    public bool                 IsReversed;
    public bool                 IsCurved;
    
    public override string EventPath => Paths.EditShape;
    
    public PathEditShapeData() {} // Parameterless constructor for serialization
    
    public PathEditShapeData(VbTransform transform, List<VbVector3> positions, float width, bool isLoop, bool isReversed, bool isCurved)
    {
        // The list is stored by reference, not copied, so later changes to the caller's list show
        // up in this payload until it is serialized.
        Transform       = transform;
        Positions       = positions;
        Width           = width;
        // The isLoop argument is stored as IsClosed, and the JSON field name follows the field,
        // not the parameter.
        IsClosed        = isLoop;
        IsReversed      = isReversed;
        IsCurved        = isCurved;
    }
}

/// <summary>
/// Inherits the shape fields; the constructor takes the properties first, then passes the six
/// geometry arguments to the base in order.
/// </summary>
public class PathCreateData : PathEditShapeData
{
    public string          Name;
    public VBColor32       Color;
    public HashSet<int>    TaskIds;
    
    public override string EventPath => Paths.New;
    
    public PathCreateData() {} // Parameterless constructor for serialization
    
    public PathCreateData(string name, VBColor32 color, HashSet<int> taskIds,
                          VbTransform transform, List<VbVector3> positions, float width, bool isLoop, bool isReversed, bool isCurved)
        : base(transform, positions, width, isLoop, isReversed, isCurved)
    {
        Name            = name;
        Color           = color;
        TaskIds         = taskIds;
    }
}

public class PathEditData : PathEventData
{
    public string            Name;
    public VBColor32         Color;
    public HashSet<int>      TaskIds;
    /// <summary>
    /// Only this class carries a speed limit; a create payload has no such field.
    /// </summary>
    public float             SpeedLimit;
    
    public override string EventPath => Paths.Edit;
    
    public PathEditData() {} // Parameterless constructor for serialization
    
    public PathEditData(string pathName, VBColor32 color, float speedLimit, HashSet<int> taskIds)
    {
        Name = pathName;
        TaskIds = taskIds;
        Color = color;
        SpeedLimit = speedLimit;
    }
}

public class PathRemoveData : PathEventData
{
    public bool Removed;
    
    public override string EventPath => Paths.Remove;
    
    public PathRemoveData() {} // Parameterless constructor for serialization
    
    public PathRemoveData(bool removed)
    {
        Removed = removed;
    }
}

public class PathTransformData : BaseTransformData
{
    /// <summary>
    /// The overrides set the path family's routing on a payload shaped by BaseTransformData.
    /// </summary>
    public override Feature Feature => global::Features.Shapes;
    public override string  EventType => PathEventData.Type;
    public override string  EventPath => PathEventData.Paths.Transform;
    
    public PathTransformData() {} // Parameterless constructor for serialization
    
    public PathTransformData(VbTransform transform)
        : base(transform)
    {
    }
}

}
