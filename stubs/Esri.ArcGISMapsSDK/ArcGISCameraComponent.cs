// Stand-in for the Esri ArcGIS Maps SDK: the camera that views the map. With no tiles to choose,
// it keeps the quality factor and places the camera from its location component when that has
// pending values.
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISCameraComponent : MonoBehaviour
    {
        public float qualityScalingFactor = 1f;

        public void Update()
        {
            if (!TryGetComponent(out ArcGISLocationComponent location) || !location.HasPendingSync)
                return;
            location.StartSync();
            location.HpTransform.UpdateUnityTransformWorldSpace();
        }
    }
}
