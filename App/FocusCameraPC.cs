using Esri.HPFramework;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using ScreenPoint = UnityEngine.Vector3;

public class FocusCameraPC : FocusCamera
{
    /// <returns>Starts from an initial rotation instead of from the universe rotation.</returns>
    protected override Quaternion GetBoundsCameraQuaternion(ref Bounds bounds)
    {
        var map = GisExtensions.ArcGISMapComponent;
        var view = map.View;

        HPTransform hpTransform = Camera.GetComponent<HPTransform>();
        var hpCameraPosition = hpTransform.UniversePosition;

        // Convert camera's universe rotation to tangent (y up) rotation.
        var tangentRotation = hpTransform.UniverseRotation.ToTangentRotation(hpCameraPosition, view);

        // Convert tangent (y up) rotation to Universe rotation in the new object's local frame
        var universeRotation = tangentRotation.ToUniverseRotation(bounds.center.ToUniversePosition(), view);

        // Convert Universe Rotation to the rotation we can use for our frusta calculations, which is a world rotation with the object's
        // position at the origin.
        var boundsCameraRotation = universeRotation.ToWorldRotation();

        return boundsCameraRotation;
    }
}
