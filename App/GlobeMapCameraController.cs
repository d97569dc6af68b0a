/*
 * Moves an ArcGIS camera location over a globe from mouse input: the scroll wheel scales its
 * height and dragging shifts its horizontal position. It registers with PointerManager as a
 * handler at general-scene-meshes priority on Start and removes itself on OnDestroy. Scrolling is
 * ignored while PointerManager reports no pointer hovering.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class GlobeMapCameraController : MonoBehaviour, IDragHandler
{
        [SerializeField] private Vector3 _sensitivity = Vector3.one;
        [SerializeField] private double _maxCameraHeight = 1.01e7, _minCameraHeight = 250;
        [SerializeField, Range(0, 90)] private double _maxCameraLatitude = 85;

        public ArcGISLocationComponent cameraLocation;

        protected virtual void Start()
        {
            PointerManager.Instance.AddHandler(PointerPriority.GeneralSceneMeshes, this);
        }

        protected virtual void OnDestroy()
        {
            PointerManager.Instance.RemoveHandler(PointerPriority.GeneralSceneMeshes, this);
        }

        protected virtual void Update()
        {
            if (PointerManager.Instance.HasNoPointersHovering) return;

            var scrollDelta = Input.mouseScrollDelta.y;
            if (scrollDelta == 0) return;

            var mapCenter = this.cameraLocation.Position;

            double newHeight = mapCenter.Z;
            // Zoom is proportional, so steps shrink near the ground: height 1000 with scroll 1 and
            // z-sensitivity 0.1 becomes 1000 × 1.1 = 1100.
            newHeight *= 1 + scrollDelta * this._sensitivity.z;
            newHeight = Clamp(newHeight, _minCameraHeight, _maxCameraHeight);

            this.cameraLocation.Position = new ArcGISPoint(mapCenter.X, mapCenter.Y, newHeight, mapCenter.SpatialReference);
        }

        void IDragHandler.OnDrag(PointerEventData pointer)
        {
            var mapCenter = this.cameraLocation.Position;

            // The drag offset is multiplied by the current height, so one pixel of drag moves the
            // camera further when it is higher.
            double newLongitude = mapCenter.X + pointer.delta.x * mapCenter.Z * this._sensitivity.x;
            double newLatitude = mapCenter.Y + pointer.delta.y * mapCenter.Z * this._sensitivity.y;
            // Only latitude is limited, to ±_maxCameraLatitude; longitude is neither clamped nor
            // wrapped.
            newLatitude = Clamp(newLatitude, -_maxCameraLatitude, _maxCameraLatitude);

            this.cameraLocation.Position = new ArcGISPoint(newLongitude, newLatitude, mapCenter.Z, mapCenter.SpatialReference);
            pointer.Use();
        }

        /// <summary>
        /// If the range is inverted, min wins because it is tested first.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            if (value <= min) return min;
            if (value >= max) return max;
            return value;
        }
}
