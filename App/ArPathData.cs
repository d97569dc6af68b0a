/*
 * Describes a path shown in AR: a name and GUID, a placement position and rotation, the point
 * list, a color that defaults to white, the linked task ids, a width, and flags for closed,
 * reversed and curved shapes.
 */
using System.Collections.Generic;
using System.Linq;

public class ArPathData {
    public string Name { get; set; }
    public string GUID { get; set; }

    public VbVector3 Position { get; set; }
    public VbRotation Rotation { get; set; }

    public List<VbVector3> Positions { get; set; }
    public VBColor32 Color { get; set; } = VBColor32.White;
    public HashSet<int> TaskIds { get; set; }
    public float Width { get; set; }
    public bool IsClosed { get; set; }
    public bool IsReversed { get; set; }
    public bool IsCurved { get; set; }

    /// <summary>
    /// Positions and TaskIds get new collections, or stay null, so editing the clone's lists does
    /// not affect this instance. All other values are assigned directly.
    /// </summary>
    public ArPathData Clone() => new() {
        Name = Name,
        GUID = GUID,
        Position = Position,
        Rotation = Rotation,
        Positions = Positions?.ToList(),
        Color = Color,
        TaskIds = TaskIds?.ToSetNew(),
        Width = Width,
        IsClosed = IsClosed,
        IsReversed = IsReversed,
        IsCurved = IsCurved
    };

    public override string ToString() => $"{nameof(ArPathData)}({Name} - {GUID})";
}
