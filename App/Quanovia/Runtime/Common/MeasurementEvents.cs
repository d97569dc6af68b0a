/*
 * Defines measurement event payloads for distance and surface-area shapes. Name, colour and task
 * ids live in MeasurementEditPropertiesData; the abstract MeasurementCreateData adds a transform
 * and a point list, and the concrete create and edit classes only choose the event path. The
 * edit-distance and edit-surface classes reuse the create constructors but pass null for name,
 * colour and task ids, so they carry geometry only. The transform event derives from
 * BaseTransformData instead and restates the measurement type, feature and path by override.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Quanovia.Runtime.Common
{

public abstract class MeasurementEventData : IEventData
{
    public const string Type = "measurement";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Shapes;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string NewDistance         = "newdistance";
        public const string EditDistance        = "editdistance";
        public const string NewSurface          = "newsurfacearea";
        public const string EditSurface         = "editsurfacearea";
        public const string EditProperties      = "editproperties";
        public const string Remove              = "remove";
        public const string Transform           = "transform";
    }
}

/// <summary>
/// Top of the property chain: the create classes inherit these three fields, so a create payload
/// always includes name, colour and task ids.
/// </summary>
public class MeasurementEditPropertiesData : MeasurementEventData
{
    public string       Name;
    public VBColor32    Color;
    /// <summary>
    /// A JSON list [3, 3, 5] deserializes into two entries, since the set drops repeats.
    /// </summary>
    public HashSet<int> TaskIds;
    
    public override string EventPath => Paths.EditProperties;
    
    public MeasurementEditPropertiesData() {} // Parameterless constructor for serialization
    
    public MeasurementEditPropertiesData(string name, VBColor32 color, HashSet<int> taskIds)
    {
        Name = name;
        Color = color;
        TaskIds = taskIds;
    }
}

public abstract class MeasurementCreateData : MeasurementEditPropertiesData
{
    public VbTransform       Transform;
    public List<VbVector3>   Positions;

    protected MeasurementCreateData() {} // Parameterless constructor for serialization

    public MeasurementCreateData(string name, VBColor32 color, HashSet<int> taskIds, VbTransform transform, List<Vector3> positions) : base(name, color, taskIds)
    {
        Transform = transform;
        // Converts each Unity Vector3 into a VbVector3 in a new list and keeps the order;
        // positions must not be null, because ConvertAll is called on it directly.
        Positions = positions.ConvertAll(x => x.ToVbVector3());
    }
}

public class MeasurementCreateDistanceData : MeasurementCreateData
{
    public override string EventPath => Paths.NewDistance;
    
    public MeasurementCreateDistanceData() {} // Parameterless constructor for serialization
    
    public MeasurementCreateDistanceData(string name, VBColor32 color, HashSet<int> taskIds, VbTransform transform, List<Vector3> positions) : base(name, color, taskIds, transform, positions)
    {

    }
}

public class MeasurementEditDistanceData : MeasurementCreateDistanceData
{
    public override string EventPath => Paths.EditDistance;
    
    public MeasurementEditDistanceData() {} // Parameterless constructor for serialization
    
    /// <summary>
    /// Name, colour and task ids stay null, so this payload describes only transform and positions;
    /// properties change through the edit-properties event.
    /// </summary>
    public MeasurementEditDistanceData(VbTransform transform, List<Vector3> positions) : base(null, null, null, transform, positions)
    {
    }
}

public class MeasurementCreateSurfaceAreaData : MeasurementCreateData
{
    public override string EventPath => Paths.NewSurface;
    
    public MeasurementCreateSurfaceAreaData() {} // Parameterless constructor for serialization
    
    public MeasurementCreateSurfaceAreaData(string name, VBColor32 color, HashSet<int> taskIds, VbTransform transform, List<Vector3> positions) : base(name, color, taskIds, transform, positions)
    {
    }
}

public class MeasurementEditSurfaceAreaData : MeasurementCreateSurfaceAreaData
{
    public override string EventPath => Paths.EditSurface;
    
    public MeasurementEditSurfaceAreaData() {} // Parameterless constructor for serialization
    
    /// <summary>
    /// As with the distance edit, only transform and positions are filled, and name, colour and
    /// task ids stay null.
    /// </summary>
    public MeasurementEditSurfaceAreaData(VbTransform transform, List<Vector3> positions) : base(null, null, null, transform, positions)
    {
    }
}

public class MeasurementRemoveData : MeasurementEventData
{
    public bool Removed;
    
    public override string EventPath => Paths.Remove;
    
    public MeasurementRemoveData() {} // Parameterless constructor for serialization
    
    public MeasurementRemoveData(bool removed)
    {
        Removed = removed;
    }
}

/// <summary>
/// Takes its payload shape from BaseTransformData and overrides the three routing properties, so
/// the event is filed under the measurement type and transform path like a MeasurementEventData
/// subclass.
/// </summary>
public class MeasurementTransformData : BaseTransformData
{
    public override Feature Feature => global::Features.Shapes;
    public override string  EventType => MeasurementEventData.Type;
    public override string  EventPath => MeasurementEventData.Paths.Transform;
    
    public MeasurementTransformData() {} // Parameterless constructor for serialization
    
    public MeasurementTransformData(VbTransform transform)
        : base(transform)
    {
    }
}

}
