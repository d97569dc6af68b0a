/*
 * Keeps one scene GameObject with a WorkZoneObject per work zone record, keyed by the record's
 * GUID. It mirrors create, edit, remove and property changes from the data controller onto those
 * objects. Existing records are built only when the GIS layer reports project data created, and
 * only then are the data-controller handlers attached. Visibility is recomputed when the timeline
 * control flag, the current tasks, the public toggle or a zone's properties change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALVIDEX;
using VALVIDEX.Controller;

public class WorkZoneController : IWorkZoneController
{
    public readonly IAssetReferencesPC AssetReferences;
    public readonly IWorkZoneDataController WorkZoneDataController;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IGisLayerController GisLayerController;
    public readonly ICurrentTasks CurrentTasks;

    public Dictionary<string, IWorkZoneObject> AllWorkZones { get; } = new();

    private bool _workzonesVisible = true;

    public event Action<IShapeObject> OnCreated = (a) => { };
    public event Action<IShapeObject> OnRemoved = (a) => { };
    public event Action<IShapeObject> OnEdited = (a) => { };

    public bool WorkZonesVisible
    {
        get => _workzonesVisible;
        set
        {
            // There is no equality guard, so every assignment reapplies visibility to all zones.
            _workzonesVisible = value;
            SetWorkZonesVisible();
        }
    }

    public WorkZoneController(IAssetReferencesPC assetReferences, IWorkZoneDataController workZoneDataController, IProjectTimeline projectTimeline, IGisLayerController gisLayerController, ICurrentTasks currentTasks)
    {
        AssetReferences = assetReferences;
        WorkZoneDataController = workZoneDataController;
        ProjectTimeline = projectTimeline;
        GisLayerController = gisLayerController;
        CurrentTasks = currentTasks;

        ProjectTimeline.ControlsVisibility.OnValueChanged += SetWorkZonesVisible;
        CurrentTasks.OnCollectionModified += SetWorkZonesVisible;
        GisLayerController.OnProjectGisDataCreated += CreateLoadedObjects;
    }

    public void Dispose()
    {
        // Removes every handler added in the constructor and in CreateLoadedObjects.
        ProjectTimeline.ControlsVisibility.OnValueChanged -= SetWorkZonesVisible;
        CurrentTasks.OnCollectionModified -= SetWorkZonesVisible;

        WorkZoneDataController.OnCreateBox -= OnCreateZone;
        WorkZoneDataController.OnCreateCylinder -= OnCreateZone;
        WorkZoneDataController.OnCreatePolygon -= OnCreateZone;
        WorkZoneDataController.OnEditBox -= OnEditZone;
        WorkZoneDataController.OnEditCylinder -= OnEditZone;
        WorkZoneDataController.OnEditPolygon -= OnEditZone;
        WorkZoneDataController.OnEditProperties -= OnEditProperties;
        WorkZoneDataController.OnRemove -= OnRemove;
        WorkZoneDataController.OnTransform -= OnTransform;

        GisLayerController.OnProjectGisDataCreated -= CreateLoadedObjects;
    }

    public void CreateLoadedObjects(object _)
    {
        foreach (var zone in WorkZoneDataController.AllWorkZones.Values)
        {
            // Records flagged Removed get no scene object.
            if (zone.Removed)
            {
                continue;
            }

            OnCreateZone(zone);
        }

        SetWorkZonesVisible();

        //Bind to events after loading
        WorkZoneDataController.OnCreateBox += OnCreateZone;
        WorkZoneDataController.OnCreateCylinder += OnCreateZone;
        WorkZoneDataController.OnCreatePolygon += OnCreateZone;
        WorkZoneDataController.OnEditBox += OnEditZone;
        WorkZoneDataController.OnEditCylinder += OnEditZone;
        WorkZoneDataController.OnEditPolygon += OnEditZone;
        WorkZoneDataController.OnEditProperties += OnEditProperties;
        WorkZoneDataController.OnRemove += OnRemove;
        WorkZoneDataController.OnTransform += OnTransform;
    }

    private void SetWorkZonesVisible()
    {
        var collection = AllWorkZones.Values;
        // Without timeline control every zone follows the toggle; with it, all zones are first
        // disabled here and then re-enabled below by task.
        bool toggle = _workzonesVisible && !ProjectTimeline.ControlsVisibility.Value;
        foreach (var value in collection)
        {
            value.SetEnabledSafe(toggle);
        }

        if (_workzonesVisible && ProjectTimeline.ControlsVisibility.Value)
        {
            // Under timeline control a zone is shown when it has no task ids or shares one with
            // the current tasks; TaskIds {A} with current tasks {A, B} is shown, and {C} is
            // hidden.
            var ids = CurrentTasks.ConvertAllToSet(x => x.UniqueId);
            foreach (var value in collection)
            {
                var task = value.Data.TaskIds;
                value.SetEnabledSafe(task.IsNullOrEmpty() || task.Overlaps(ids));
            }
        }
    }

    private void OnEditProperties(WorkZoneData data)
    {
        if (AllWorkZones.TryGetValue(data.GUID, out var zone))
        {
            // Only the colour is copied here; other edits arrive through OnEditZone.
            zone.Color = data.Color.ToColor();
            SetWorkZonesVisible();
        }
    }

    private void OnCreateZone(WorkZoneData data)
    {
        var holder = new GameObject(data.Name);
        var zone = holder.AddComponent<WorkZoneObject>();
        zone.ProceduralModel.Renderer.material = AssetReferences.WorkZoneMaterial;
        zone.Data = data;

        // Dictionary.Add throws if the GUID is already present, so each record can be created only
        // once.
        AllWorkZones.Add(zone.Data.GUID, zone);
        // Visibility is applied before OnCreated, so listeners get the zone already enabled or
        // disabled.
        SetWorkZonesVisible();
        OnCreated(zone);
    }

    private void OnEditZone(WorkZoneData data)
    {
        if (AllWorkZones.TryGetValue(data.GUID, out var zone))
        {
            zone.Data = data;
            OnEdited(zone);
        }
        else
        {
            // An edit for an unknown GUID creates the zone instead.
            OnCreateZone(data);
        }
    }

    private void OnRemove(WorkZoneData data)
    {
        if (AllWorkZones.TryGetValue(data.GUID, out var zone))
        {
            // The zone is dropped from the map before listeners are notified, and its object is
            // destroyed only after they run.
            AllWorkZones.Remove(data.GUID);
            OnRemoved(zone);
            zone.Destroy();
        }
    }

    private void OnTransform(WorkZoneData data, bool ignore)
    {
        // The zone object is not touched here; the record's Transformed call is skipped when
        // ignore is true.
        if (!ignore)
        {
            data.Transformed();
        }
    }
}
