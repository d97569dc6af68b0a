/*
 * Event data for changing only a box zone's shape under EventPath "boxshape", passing null for
 * name, color and task ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkZoneEditBoxData : WorkZoneCreateBoxData
{
    public override string EventPath => "boxshape";

    public WorkZoneEditBoxData() { }

    public WorkZoneEditBoxData(
        VbTransform transform,
        List<Vector3> positions,
        float height,
        float width,
        float length)
        : base(null, null, null, transform, positions, height, width, length)
    {
    }
}
