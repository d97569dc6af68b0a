/*
 * Tracks a list of location markers and reports changes through a callback.
 */
using System;
using System.Collections.Generic;

public interface ILocationMarkerCoordinator {
   void SetAndTrack(List<LocationMarker> arMarkers, Action<List<LocationMarker>> onMarkersChanged);
   /// <summary>
   /// Stops tracking and clears the markers.
   /// </summary>
   void StopTrackingAndClear();
   void RenameMarkers(List<LocationMarker> markers, string newName);
}
