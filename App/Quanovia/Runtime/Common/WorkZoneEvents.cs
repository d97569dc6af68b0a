/*
 * Defines work-zone event payloads under the workzone type and the Shapes feature. Paths holds a
 * new path and an edit-shape path for each shape kind (box, cylinder, polygon), plus remove,
 * assign and transform. WorkZoneEditData sends name, colour and task ids on the assign path, which
 * is called Edit in code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanovia.Runtime.Common
{

public abstract class WorkZoneEventData : IEventData
{
    public const string Type = "workzone";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Shapes;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string BoxNew = "box";
        public const string BoxEdit = "boxshape";
        public const string CylinderNew = "cylinder";
        public const string CylinderEdit = "cylindershape";
        public const string PolygonNew = "polygon";
        public const string PolygonEdit = "polygonshape";
        public const string Remove = "remove";
        public const string Edit = "assign";
        public const string Transform = "transform";
    }
}

public class WorkZoneEditData : WorkZoneEventData
{
    public string            Name;
    public VBColor32         Color;
    /// <summary>
    /// Duplicate task ids collapse, since the set keeps each id once.
    /// </summary>
    public HashSet<int>      TaskIds;
    
    public override string EventPath => Paths.Edit;
    
    public WorkZoneEditData() {} // Parameterless constructor for serialization
    
    public WorkZoneEditData(string name, VBColor32 color, HashSet<int> taskIds)
    {
        Name = name;
        Color = color;
        TaskIds = taskIds;
    }
}

}
