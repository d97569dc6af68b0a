/*
 * Places a marker at a transform as an undoable step. A marker whose previous transform is NaN
 * counts as new: redo names it, clears the selection and adds it to the live list, and undo
 * removes it again. For an existing marker, undo restores the previous transform only while the
 * marker is still in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Unity.Mathematics;
using UnityEngine;

public class LocationMarkerPlacementController : ILocationMarkerPlacementController {
    public readonly ILocationMarkers LocationMarkers;
    public readonly ILocationMarkerSelection Selection;
    public readonly IUndoRedo UndoRedo;

    public LocationMarkerPlacementController(ILocationMarkers locationMarkers, ILocationMarkerSelection selection, IUndoRedo undoRedo) {
        LocationMarkers = locationMarkers;
        Selection = selection;
        UndoRedo = undoRedo;
    }

    public void SetMarkerTransform(ILocationMarker marker, VbTransform transform) {
        VbTransform previousTransform = marker.Transform;
        // Captured once at call time. With 3 markers, the new one becomes "Image Target 4" on
        // every redo.
        int number = LocationMarkers.AllMarkers.Count + 1;

        UndoRedo.Add(new UndoRedoDelegates(Undo, Redo).Do());

        bool Undo() {
            if (previousTransform.IsNaN) {
                return LocationMarkers.AllMarkers.Remove(marker);
            }
            if (LocationMarkers.AllMarkers.Contains(marker)) {
                marker.Transform = previousTransform;
                return true;
            }
            return false;
        }

        bool Redo() {
            marker.Transform = transform;
            if (previousTransform.IsNaN) {
                marker.Name = $"Image Target {number}";
                Selection.Clear();
                LocationMarkers.AllMarkers.Add(marker);
            }
            return true;
        }
    }
}
