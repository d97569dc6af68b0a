/*
 * Contract for measurement records keyed by guid. The create methods return the guid that the
 * edit, property, removal and transform calls then take, and events with matching names carry the
 * affected data. Distance and surface area share shape-based create and edit signatures but raise
 * separate events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handlers creation of <see cref="MeasurementData"/> objects.
/// </summary>
public interface IMeasurementDataController
{
    event Action<DistanceMeasurementData> OnCreateDistance;
    event Action<DistanceMeasurementData> OnEditDistance;
    event Action<SurfaceAreaMeasurementData> OnCreateSurfaceArea;
    event Action<SurfaceAreaMeasurementData> OnEditSurfaceArea;
    event Action<MeasurementData> OnEditProperties;
    event Action<MeasurementData> OnRemove;
    event Action<MeasurementData, bool> OnTransform;

    Dictionary<string, MeasurementData> AllMeasurements { get; }

    string CreateDistance(string name, VBColor32 color, HashSet<int> taskIds, IShapeData data);
    string CreateSurfaceArea(string name, VBColor32 color, HashSet<int> taskIds, IShapeData data);

    void EditDistance(string guid, IShapeData data);
    void EditSurfaceArea(string guid, IShapeData data);

    void EditProperties(string guid, string name, VBColor32 color, HashSet<int> taskIds);

    /// <summary>
    /// Takes a flag rather than only removing, so a removal can also be cleared.
    /// </summary>
    void SetRemoved(string guid, bool removed);
    void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure);
}
