using System;
using System.Collections.Generic;

/// <summary>
/// Interface for labels view for location markers.
/// </summary>
public interface ILocationMarkerLabelsView
{
    /// <summary>
    /// Map between location markers and their corresponding labels.
    /// </summary>
    Dictionary<ILocationMarker, LocationMarkerItem> MarkerToLabel { get; }

    /// <summary>
    /// Setting to show (true) or hide (false) location marker labels.
    /// </summary>
    bool LabelsAreVisible { get; set; }

    /// <summary>
    /// Add a new label that corresponds to a location and invokes a callback when the label is clicked.
    /// </summary>
    void AddLabel(ILocationMarker location, Action<ILocationMarker> onClick);

    /// <summary>
    /// Clear all current labels.
    /// </summary>
    void ClearLabels();

    /// <summary>
    /// Remove an existing label.
    /// </summary>
    void RemoveLabel(ILocationMarker view);

    /// <summary>
    /// Replaces existing labels with 1 per location, invoking a callback when a label is clicked.
    /// </summary>
    void SetLabels(List<ILocationMarker> markers, Action<ILocationMarker> onMarkerChosen);
}
