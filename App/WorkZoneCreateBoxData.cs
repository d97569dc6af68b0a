/*
 * Carries the data for creating a box work zone: height, length and width on top of the shared
 * zone data, sent under EventPath "box".
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkZoneCreateBoxData : WorkZoneCreateData
{
    public float Height;
    public float Length;
    public float Width;

    public override string EventPath => "box";

    public WorkZoneCreateBoxData() { }

    /// <summary>
    /// Takes Unity Vector3 positions, which the base converts, with sizes ordered height, width,
    /// length.
    /// </summary>
    public WorkZoneCreateBoxData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<Vector3> positions,
        float height,
        float width,
        float length)
        : base(name, color, taskIds, transform, positions)
    {
        Height = height;
        Length = length;
        Width = width;
    }

    /// <summary>
    /// Takes VbVector3 positions as they are, with sizes ordered length, width, height, the reverse
    /// of the Vector3 overload, so callers must match the overload they pick.
    /// </summary>
    public WorkZoneCreateBoxData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<VbVector3> positions,
        float length,
        float width,
        float height)
        : base(name, color, taskIds, transform, positions)
    {
        Height = height;
        Length = length;
        Width = width;
    }
}
