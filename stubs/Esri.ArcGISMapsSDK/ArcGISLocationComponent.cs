// Stand-in for the Esri ArcGIS Maps SDK: places its object at a geographic position and
// heading/pitch/roll through the map's view and the object's HPTransform. A position or rotation
// that is set is synced on StartSync (or the next Update) once the map is drawn; otherwise both are
// read back from the HPTransform, so they follow the object when something else moves it.
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISLocationComponent : MonoBehaviour
    {
        public enum SyncAction
        {
            None,
            SurfaceAlignedYawRespected
        }

        private ArcGISPoint _position;
        private ArcGISRotation _rotation = new ArcGISRotation(0, 90, 0);
        private bool _positionPending;
        private bool _rotationPending;

        public ArcGISSurfacePlacementMode SurfacePlacementMode { get; set; } = ArcGISSurfacePlacementMode.AbsoluteHeight;

        public HPTransform HpTransform => GetComponent<HPTransform>() ?? gameObject.AddComponent<HPTransform>();

        internal bool HasPendingSync => _positionPending || _rotationPending;

        private ArcGISMapComponent Map => GetComponentInParent<ArcGISMapComponent>(true) ?? FindAnyObjectByType<ArcGISMapComponent>();

        public ArcGISPoint Position
        {
            get
            {
                var map = _positionPending ? null : Map;
                return map != null ? map.View.WorldToGeographic(HpTransform.UniversePosition) : _position;
            }
            set
            {
                _position = value;
                _positionPending = true;
            }
        }

        public ArcGISRotation Rotation
        {
            get
            {
                var map = _rotationPending ? null : Map;
                if (map == null) return _rotation;
                var hp = HpTransform;
                return GeoUtils.FromCartesianRotation(hp.UniversePosition, hp.UniverseRotation.ToQuaterniond(), map.View.SpatialReference, map.View.Map.MapType);
            }
            set
            {
                _rotation = value;
                _rotationPending = true;
            }
        }

        /// <summary>Writes the position and rotation to the HPTransform once the map is drawn (no terrain to align to here, so
        /// every action places alike).</summary>
        public void StartSync(SyncAction action = SyncAction.None)
        {
            var map = Map;
            if (map == null || !map.Drawn) return;
            var hp = HpTransform;
            var position = _position;
            if (!_positionPending || position == null)
                position = map.View.WorldToGeographic(hp.UniversePosition);
            var rotation = _rotationPending ? _rotation : Rotation;
            // An object never placed stands at the universe's origin, where no local frame reads its rotation: its own is read
            // in the map's frame (east, up, north), as it lay before the map was drawn.
            if (double.IsNaN(rotation.Heading + rotation.Pitch + rotation.Roll))
                rotation = Geodesy.FromLocalRotation(hp.UniverseRotation.ToQuaterniond());
            var universePosition = map.View.GeographicToWorld(position);
            hp.UniversePosition = universePosition;
            hp.UniverseRotation = GeoUtils.ToCartesianRotation(universePosition, rotation, map.View.SpatialReference, map.View.Map.MapType).ToQuaternion();
            _positionPending = false;
            _rotationPending = false;
        }

        protected virtual void Update()
        {
            if (HasPendingSync)
                StartSync();
        }
    }
}
