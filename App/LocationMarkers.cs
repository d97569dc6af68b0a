using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every location marker and the scene view that currently shows each one.
/// </summary>
public class LocationMarkers : ILocationMarkers
{
    public IEventfulList<ILocationMarker> AllMarkers { get; } = new EventfulList<ILocationMarker>();
    public readonly Dictionary<ILocationMarker, ILocationMarkerView> MarkerToView = new();
    System.Collections.Generic.IDictionary<ILocationMarker, ILocationMarkerView> ILocationMarkers.MarkerToView => MarkerToView;
}
