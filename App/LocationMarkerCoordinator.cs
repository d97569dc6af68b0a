/*
 * Keeps an external list of LocationMarker copies in step with the live marker list. SetAndTrack
 * loads clones of the given markers into the live list and stores a callback. From then on, every
 * add, remove, rename or transform change schedules a deferred report that passes fresh clones to
 * the callback, or null when no markers remain. StopTrackingAndClear drops the callback before
 * clearing. RenameMarkers records a rename as an undoable step.
 */
using System;
using System.Collections.Generic;

public class LocationMarkerCoordinator : IDisposable, ILocationMarkerCoordinator {
    /// <summary>
    /// Null while nothing is tracked, and MarkersChanged then schedules nothing.
    /// </summary>
    private Action<List<LocationMarker>> OnMarkersChanged;

    public readonly ILocationMarkers LocationMarkers;
    public readonly IUndoRedo UndoRedo;

    public LocationMarkerCoordinator(ILocationMarkers locationMarkers, IUndoRedo undoRedo) {
        LocationMarkers = locationMarkers;
        UndoRedo = undoRedo;

        LocationMarkers.AllMarkers.AddEvents(OnAdded, OnRemoved);
    }

    public void Dispose() {
        LocationMarkers.AllMarkers.RemoveEvents(OnAdded, OnRemoved);
        // Removes any pending deferred report, so it cannot run after disposal.
        DelayCall.UniqueCalls.Remove(MarkersChangedDelayed);
    }

    public void OnAdded(ILocationMarker marker) {
        marker.OnNameChanged       += OnNameChanged;
        marker.OnTransformChanged += OnTransformChanged;
        MarkersChanged();
    }

    public void OnRemoved(ILocationMarker marker) {
        marker.OnNameChanged       -= OnNameChanged;
        marker.OnTransformChanged -= OnTransformChanged;
        MarkersChanged();
    }

    public void OnNameChanged(string a) => MarkersChanged();
    public void OnTransformChanged(VbTransform a) => MarkersChanged();

    public void MarkersChanged() {
        if (OnMarkersChanged != null) {
            // AddUnique lets several changes made before the deferred call runs produce a single
            // report.
            DelayCall.AddUnique(MarkersChangedDelayed);
        }
    }

    public void MarkersChangedDelayed() {
        IEventfulList<ILocationMarker> markers = LocationMarkers.AllMarkers;
        if (markers.Count > 0) {
            // Clones are passed, so the receiver never holds live marker instances.
            List<LocationMarker> newMarkers = new(markers.Count);
            for (int i = 0; i < markers.Count; i++) {
                ILocationMarker marker = markers[i];
                newMarkers.Add((LocationMarker)marker.Clone());
            }
            OnMarkersChanged?.Invoke(newMarkers);
        } else {
            // An empty list is reported as null, matching SetAndTrack, which treats null or empty
            // as "clear".
            OnMarkersChanged?.Invoke(null);
        }
    }

    public void SetAndTrack(List<LocationMarker> arMarkers, Action<List<LocationMarker>> onMarkersChanged) {
        if (arMarkers.IsNullOrEmpty()) {
            LocationMarkers.AllMarkers.Clear();
        } else {
            List<ILocationMarker> markers = new(arMarkers.Count);
            for (int i = 0; i < arMarkers.Count; i++) {
                LocationMarker arMarker = arMarkers[i];
                // Clones are stored, so the caller's list and the live list share no instances.
                markers.Add(arMarker.Clone());
            }
            LocationMarkers.AllMarkers.ApplySelection(SelectionType.New, markers);
        }

        // The callback is assigned after loading, so when nothing was tracked before, the loading
        // adds schedule no report.
        this.OnMarkersChanged = onMarkersChanged;
    }

    public void StopTrackingAndClear() {
        // The callback is dropped first, so the removals from Clear report nothing.
        OnMarkersChanged = null;
        LocationMarkers.AllMarkers.Clear();
    }

    public void RenameMarkers(List<LocationMarker> markers, string newName) {
        // Old names are captured now, in the same index order as markers, for Undo.
        List<(ILocationMarker, string)> originalNames = new();
        foreach (LocationMarker marker in markers) {
            originalNames.Add((marker, marker.Name));
        }

        UndoRedo.Add(new UndoRedoDelegates(Undo, Redo).Do());

        bool Undo() {
            for (int i = 0; i < markers.Count; i++) {
                // If any marker has left the live list, the step returns false. Markers earlier in
                // the loop keep their changed names.
                if (!LocationMarkers.AllMarkers.Contains(markers[i])) {
                    return false;
                }
                markers[i].Name = originalNames[i].Item2;
            }
            // Raised once after all names are set.
            LocationMarkers.AllMarkers.InvokeCollectionModified();
            return true;
        }

        bool Redo() {
            for (int i = 0; i < markers.Count; i++) {
                if (!LocationMarkers.AllMarkers.Contains(markers[i])) {
                    return false;
                }
                markers[i].Name = newName;
            }
            LocationMarkers.AllMarkers.InvokeCollectionModified();
            return true;
        }
    }
}
