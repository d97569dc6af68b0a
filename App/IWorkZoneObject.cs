/*
 * Shape object over work zone data that also exposes its procedural polygon model.
 */
using UnityEngine;
using VALVIDEX;

public interface IWorkZoneObject : IShapeObject<WorkZoneData>
{
    ProceduralPolygonShape ProceduralModel { get; }
}
