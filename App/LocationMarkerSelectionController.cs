/*
 * Keeps the marker selection exclusive from other selectables in both directions. It also clears
 * the selection when the AR view editor closes and drops markers that leave the live list.
 */
using System;

public class LocationMarkerSelectionController : IDisposable {
    public readonly IActiveArView ActiveArView;
    public readonly ILocationMarkers LocationMarkers;
    public readonly ILocationMarkerSelection Selection;
    public readonly ITransformGizmoController TransformGizmo;

    public LocationMarkerSelectionController(
        IActiveArView activeArView,
        ILocationMarkers locationMarkers,
        ILocationMarkerSelection selection,
        ITransformGizmoController transformGizmo
    ) {
        ActiveArView = activeArView;
        LocationMarkers = locationMarkers;
        Selection = selection;
        TransformGizmo = transformGizmo;

        Selection.Base.OnItemAdded += SelectableSelected;
        Selection.OnItemAdded += LocationSelected;
        LocationMarkers.AllMarkers.AddEvents(OnLocationCreated, OnLocationRemoved);
        ActiveArView.OnEditorClosed += ClearSelection;
    }

    public void Dispose() {
        Selection.Base.OnItemAdded -= SelectableSelected;
        Selection.OnItemAdded -= LocationSelected;
        LocationMarkers.AllMarkers.RemoveEvents(OnLocationCreated, OnLocationRemoved);
        ActiveArView.OnEditorClosed -= ClearSelection;
    }

    private void ClearSelection() {
        Selection.Clear();
    }

    private void OnLocationCreated(ILocationMarker location) {
        // A marker returning to the live list while still selected is removed and added again, so
        // selection-added handlers run for it once more.
        if (Selection.Remove(location)) {
            Selection.Add(location);
        }
    }

    private void OnLocationRemoved(ILocationMarker location) {
        Selection.Remove(location);
    }

    private void SelectableSelected(ISelectable selectable) {
        // Selecting anything other than a marker clears the marker selection.
        if (selectable is not ILocationMarker) {
            Selection.Clear();
        }
    }

    private void LocationSelected(ILocationMarker location) {
        // Selecting a marker removes every non-marker from the shared selection.
        Selection.Base.RemoveWhere(selectable => selectable is not ILocationMarker);
    }
}
