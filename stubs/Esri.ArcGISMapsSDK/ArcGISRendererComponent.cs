// Stand-in for the Esri ArcGIS Maps SDK: the map's renderer; the map's tile meshes are its children. The stand-in
// fetches no tiles or elevation: it draws one flat ground tile at elevation 0 under the map's origin, level with the
// ellipsoid there (the east-north plane), so rays cast at the map hit the ground; with the map's mesh colliders enabled
// the tile has a mesh collider. The tile is shown once the map is drawn.
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    public class ArcGISRendererComponent : MonoBehaviour
    {
        /// <summary>Half the ground tile's width, in metres.</summary>
        const float GroundExtent = 100000;

        private HPTransform _ground;

        protected virtual void Awake()
        {
            var tile = new GameObject("GroundTile");
            tile.transform.SetParent(transform, false);
            const float e = GroundExtent;
            tile.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-e, 0, -e), new Vector3(-e, 0, e), new Vector3(e, 0, e), new Vector3(e, 0, -e) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
            tile.AddComponent<MeshRenderer>();
            _ground = tile.AddComponent<HPTransform>();
            tile.SetActive(false);
            SetColliders(GetComponentInParent<ArcGISMapComponent>()?.MeshCollidersEnabled == true);
        }

        /// <summary>Gives the ground tile a mesh collider of its mesh, or takes it away.</summary>
        internal void SetColliders(bool enabled)
        {
            if (_ground == null) return;
            var collider = _ground.GetComponent<MeshCollider>();
            if (enabled && collider == null)
                _ground.gameObject.AddComponent<MeshCollider>().sharedMesh = _ground.GetComponent<MeshFilter>().sharedMesh;
            else if (!enabled && collider != null)
                Destroy(collider);
        }

        /// <summary>Lays the ground tile at the map's origin, at elevation 0, shown while the map is drawn.</summary>
        internal void PlaceGround(bool drawn)
        {
            var map = GetComponentInParent<ArcGISMapComponent>();
            if (_ground == null || map == null) return;
            _ground.gameObject.SetActive(drawn);
            var origin = map.OriginPosition;
            var universe = map.View.GeographicToWorld(new ArcGISPoint(origin.X, origin.Y, 0, origin.SpatialReference));
            _ground.UniversePosition = universe;
            _ground.UniverseRotation = Geodesy.EnuRotation(universe, map.MapType).ToQuaternion();
            _ground.UpdateUnityTransformWorldSpace();
        }
    }
}
