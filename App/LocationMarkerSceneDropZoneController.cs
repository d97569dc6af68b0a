/*
 * Handles location markers dropped into the scene. A drop is accepted if at least one dragged
 * marker has no placement yet, meaning a NaN or default transform. Every dragged marker gets the
 * same transform, built from the hit point with a rotation facing along the surface normal.
 */
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using VALVIDEX.Utility;
using Unity.Mathematics;
using UnityEngine;

public class LocationMarkerSceneDropZoneController : SceneDropZoneController<ILocationMarker> {
    public readonly ILocationMarkerPlacementController LocationMarkerInstantiationController;

    public override Feature Feature => Features.LocationMarkers;
    /// <summary>
    /// The drop indicator is turned to match the surface normal.
    /// </summary>
    protected override bool RotateIndicatorByNormal => true;

    public LocationMarkerSceneDropZoneController(
        SceneDropZoneControllerReferences references,
        ILocationMarkerPlacementController locationMarkerInstantiationController
    ) : base(references) {
        LocationMarkerInstantiationController = locationMarkerInstantiationController;
    }

    protected override bool CanDrop(IReadOnlyList<ILocationMarker> items, VBRaycastHit target) {
        foreach (ILocationMarker locationMarker in items) {
            // One unplaced marker is enough to accept the whole drop.
            if (locationMarker.Transform.IsNaN || locationMarker.Transform == default) {
                return true;
            }
        }
        return false;
    }

    protected override bool HandleDrop(IReadOnlyList<ILocationMarker> items, VBRaycastHit target) {
        Vector3 position = target.Point;
        quaternion rotation = MathUtilities.SafeLookRotation(target.Normal);
        VbTransform transform = new(position.ToVbPosition(), rotation.ToVbRotation(position.ToUniversePosition()));

        foreach (ILocationMarker locationMarker in items) {
            // Each call records its own undo step, so dropping two markers adds two steps.
            LocationMarkerInstantiationController.SetMarkerTransform(locationMarker, transform);
        }

        return true;
    }
}
