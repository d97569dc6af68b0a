/*
 * Base for work zone creation events, adding a transform and a position list to the edit data.
 * Positions are always stored as VbVector3, converted from Unity Vector3 when given that way.
 */
using Quanovia.Runtime.Common;
using System.Collections.Generic;
using UnityEngine;

public abstract class WorkZoneCreateData : WorkZoneEditData
{
    public VbTransform Transform;
    public List<VbVector3> Positions;

    protected WorkZoneCreateData() { }

    protected WorkZoneCreateData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<Vector3> positions)
        : base(name, color, taskIds)
    {
        Transform = transform;
        // Each point maps through ToVbVector3 into a new list; a null list throws here, while the
        // VbVector3 overload stores null as is.
        Positions = positions.ConvertAll(x => x.ToVbVector3());
    }

    protected WorkZoneCreateData(
        string name,
        VBColor32 color,
        HashSet<int> taskIds,
        VbTransform transform,
        List<VbVector3> positions)
        : base(name, color, taskIds)
    {
        Transform = transform;
        Positions = positions;
    }
}
