/*
 * Carries the data for creating a polygon work zone, the shared zone data plus a height, under
 * EventPath "polygon".
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkZoneCreatePolygonData : WorkZoneCreateData
{
    public float Height;

    public override string EventPath => "polygon";

    public WorkZoneCreatePolygonData() { }

    /// <summary>
    /// Positions must be non-null, since the base converts them from Vector3.
    /// </summary>
    public WorkZoneCreatePolygonData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<Vector3> positions,
        float height)
        : base(name, color, taskIds, transform, positions)
    {
        Height = height;
    }
}
