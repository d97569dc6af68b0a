// Stand-in for the Esri ArcGIS Maps SDK: the camera that views the map. With no tiles to choose,
// it keeps the quality factor and places the camera from its location component when that has
// pending values; its far clip plane reaches the map's horizon seen from the camera's altitude.
using System;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISCameraComponent : MonoBehaviour
    {
        public float qualityScalingFactor = 1f;

        /// <summary>The far clip plane where none is farther: the stand-in camera's own.</summary>
        const float MinFarClipPlane = 1000;

        public void Update()
        {
            if (!TryGetComponent(out ArcGISLocationComponent location))
                return;
            if (location.HasPendingSync)
            {
                location.StartSync();
                location.HpTransform.UpdateUnityTransformWorldSpace();
            }
            if (TryGetComponent(out Camera camera))
            {
                var altitude = Math.Max(0, location.Position.Z);
                camera.farClipPlane = (float)Math.Max(MinFarClipPlane, Math.Sqrt(altitude * (2 * Geodesy.A + altitude)));
            }
        }
    }
}
