/*
 * Event data for changing a polygon zone's shape under EventPath "polygonshape", reusing polygon
 * creation data with name, color and task ids null.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkZoneEditPolygonData : WorkZoneCreatePolygonData
{
    public override string EventPath => "polygonshape";

    public WorkZoneEditPolygonData() { }

    public WorkZoneEditPolygonData(
        VbTransform transform,
        List<Vector3> positions,
        float height)
        : base(null, null, null, transform, positions, height)
    {
    }
}
