/*
 * Carries the data for creating a cylinder work zone: height and radius on top of the shared zone
 * data, under EventPath "cylinder".
 */
using System.Collections.Generic;

public class WorkZoneCreateCylinderData : WorkZoneCreateData
{
    public float Height;
    public float Radius;

    public override string EventPath => "cylinder";

    public WorkZoneCreateCylinderData() { }

    /// <summary>
    /// The cast selects the VbVector3 base overload, because a bare null would match both list
    /// types; positions stay null.
    /// </summary>
    public WorkZoneCreateCylinderData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        float height,
        float radius)
        : base(name, color, taskIds, transform, (List<VbVector3>)null)
    {
        Height = height;
        Radius = radius;
    }

    public WorkZoneCreateCylinderData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<VbVector3> positions,
        float height,
        float radius)
        : base(name, color, taskIds, transform, positions)
    {
        Height = height;
        Radius = radius;
    }
}
