using System.Collections.Generic;

/// <summary>
/// Interface for readonly way of storing active location markers.
/// </summary>
public interface ILocationMarkers
{
    /// <summary>
    /// Observable list of all active markers.
    /// </summary>
    IEventfulList<ILocationMarker> AllMarkers { get; }
    /// <summary>
    /// Each marker maps to its scene view.
    /// </summary>
    IDictionary<ILocationMarker, ILocationMarkerView> MarkerToView  { get; }
}
