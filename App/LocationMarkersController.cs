/*
 * Gives each live marker a pooled scene view. The pool and a parent object are created on the
 * first marker. Views are acquired under that parent, linked to their marker and recorded in
 * MarkerToView. Removal unlinks a view, takes it off the transform gizmo and returns it to the
 * pool. The constructor replays markers that already exist. Dispose releases them all, destroys
 * the parent and disposes the pool.
 */
using System;
using Esri.ArcGISMapsSDK.Utils;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using UnityEngine;

public class LocationMarkersController : IDisposable {
    public const string ParentName = nameof(LocationMarkers);

    public readonly LocationMarkers LocationMarkers;
    public readonly IAssetReferences AssetReferences;
    public readonly ITransformGizmoController TransformGizmo;

    private Transform _parent;

    public PrefabPool<ILocationMarkerView> MarkerPool { get; private set; }

    public LocationMarkersController(
        LocationMarkers locationMarkers,
        IAssetReferences assetReferences,
        ITransformGizmoController transformGizmo
    ) {
        LocationMarkers = locationMarkers;
        AssetReferences = assetReferences;
        TransformGizmo = transformGizmo;

        LocationMarkers.AllMarkers.AddEvents(OnMarkerAdded, OnMarkerRemoved);

        foreach (ILocationMarker marker in LocationMarkers.AllMarkers) {
            OnMarkerAdded(marker);
        }
    }

    public void Dispose() {
        LocationMarkers.AllMarkers.RemoveEvents(OnMarkerAdded, OnMarkerRemoved);

        foreach (ILocationMarker marker in LocationMarkers.AllMarkers) {
            OnMarkerRemoved(marker);
        }

        if (_parent != null) {
            UnityEngine.Object.Destroy(_parent.gameObject);
        }
        MarkerPool?.Dispose();
    }

    private void OnMarkerAdded(ILocationMarker marker) {
        // The pool and parent are created on first use, so nothing is instantiated while there are
        // no markers.
        if (_parent == null) {
            MarkerPool = new PrefabPool<ILocationMarkerView>(AssetReferences.LocationMarkerPrefab);
            MarkerPool.SetHPParent();
            _parent = new GameObject(ParentName).transform;
            _parent.SetHPParent(false);
        }
        ILocationMarkerView instance = MarkerPool.Acquire(_parent);
        instance.transform.SetHPParent(false);
        instance.Marker = marker;
        LocationMarkers.MarkerToView.Add(marker, instance);
    }

    private void OnMarkerRemoved(ILocationMarker marker) {
        // A view that is already destroyed is dropped from the map but not released.
        if (LocationMarkers.MarkerToView.Remove(marker, out ILocationMarkerView instance) && !instance.IsNullOrDestroyed()) {
            // Detached first, so the gizmo no longer targets a view that is going back to the
            // pool.
            TransformGizmo.RemoveTarget(instance.transform);
            // Clearing Marker leaves the pooled view with no reference to the removed marker.
            instance.Marker = null;
            MarkerPool.Release(instance);
        }
    }
}
