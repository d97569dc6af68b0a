using System;
using Esri.HPFramework;

/// <summary>
/// Keeps one label per marker in step with the marker list, the labels-visible setting and the
/// selection state.
/// </summary>
public class LocationMarkerLabelsController : IDisposable {
    public readonly ILocationMarkerSelection Selection;
    public readonly ILocationMarkers LocationMarkers;
    public readonly ILocationMarkerLabelsView LocationMarkerLabelsView;
    public readonly ILocationMarkerSettings Settings;
    public readonly ISelectionTypeController SelectionTypeController;

    public LocationMarkerLabelsController(ILocationMarkerSelection selection, ILocationMarkers locationMarkers, ILocationMarkerLabelsView locationMarkerLabelsView, ILocationMarkerSettings settings, ISelectionTypeController selectionTypeController) {
        Selection = selection;
        LocationMarkers = locationMarkers;
        LocationMarkerLabelsView = locationMarkerLabelsView;
        Settings = settings;
        SelectionTypeController = selectionTypeController;

        LocationMarkers.AllMarkers.AddEvents(OnMarkerAdded, OnMarkerRemoved);
        Settings.LabelsAreVisible.OnValueChangedTo += OnLabelsVisibilityChanged;
        // Applies the current setting at once, since the change event only fires on later changes.
        OnLabelsVisibilityChanged(Settings.LabelsAreVisible.Value);
        Selection.AddEvents(OnItemSelected, OnItemDeselected);
    }

    public void Dispose() {
        LocationMarkers.AllMarkers.RemoveEvents(OnMarkerAdded, OnMarkerRemoved);
        Settings.LabelsAreVisible.OnValueChangedTo -= OnLabelsVisibilityChanged;
        Selection.RemoveEvents(OnItemSelected, OnItemDeselected);
        // The view may already be destroyed by Unity when disposal happens during teardown.
        if (!LocationMarkerLabelsView.IsNullOrDestroyed()) {
            LocationMarkerLabelsView.ClearLabels();
        }
    }

    private void OnLabelsVisibilityChanged(bool visible) {
        LocationMarkerLabelsView.LabelsAreVisible = visible;
    }

    private void OnMarkerAdded(ILocationMarker marker) {
        LocationMarkerLabelsView.AddLabel(marker, SelectLocationMarkerView);
        // A newly added marker may already be selected, for example after undo re-adds it, so its
        // label starts toggled to match.
        OnSelectionChanged(marker, Selection.Contains(marker));
    }

    private void OnMarkerRemoved(ILocationMarker marker) {
        LocationMarkerLabelsView.RemoveLabel(marker);
    }

    private void OnItemSelected(ILocationMarker location) {
        OnSelectionChanged(location, true);
    }

    private void OnItemDeselected(ILocationMarker location) {
        OnSelectionChanged(location, false);
    }

    private void OnSelectionChanged(ILocationMarker location, bool isSelected) {
        // Markers without a label are ignored.
        if (LocationMarkerLabelsView.MarkerToLabel.TryGetValue(location, out LocationMarkerItem label)) {
            label.SetToggled(isSelected);
        }
    }

    private void SelectLocationMarkerView(ILocationMarker location) {
        SelectionType selectionType = SelectionTypeController.CurrentType;
        // Clicking a label uses the current selection mode, such as new or additive.
        Selection.ApplySelection(selectionType, location);
    }
}
