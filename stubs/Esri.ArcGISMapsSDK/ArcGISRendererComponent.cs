// Stand-in for the Esri ArcGIS Maps SDK: the map's renderer; the map's tile meshes are its children. The stand-in
// fetches no tiles or elevation: it draws one ground tile at elevation 0, so rays cast at the map hit the ground. A local
// map's tile is flat, under the map's origin, level with the ellipsoid there (the east-north plane); a global map's is
// the ellipsoid itself about the point under the map's camera (or the origin, with no camera), out to the horizon seen
// from the camera's altitude, laid again as the camera moves. With the map's mesh colliders enabled the tile has a mesh
// collider. The tile is shown once the map is drawn.
using System;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    public class ArcGISRendererComponent : MonoBehaviour
    {
        /// <summary>Half the flat ground tile's width, in metres; a global map's tile reaches at least as far.</summary>
        const float GroundExtent = 100000;
        /// <summary>A global map's tile: spokes round the point under the camera, and rings from a metre out, each a fifth farther than the last.</summary>
        const int Spokes = 64;
        const double FirstRing = 1, RingGrowth = 1.2;

        private HPTransform _ground;
        private double3 _laidFrom;

        protected virtual void Awake()
        {
            var tile = new GameObject("GroundTile");
            tile.transform.SetParent(transform, false);
            tile.AddComponent<MeshFilter>().sharedMesh = new Mesh();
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

        /// <summary>A drawn global map's ground follows its camera.</summary>
        protected virtual void LateUpdate()
        {
            var map = GetComponentInParent<ArcGISMapComponent>();
            if (map != null && map.Drawn && map.MapType == ArcGISMapType.Global && !CameraPosition(map).Equals(_laidFrom)) PlaceGround(true);
        }

        /// <summary>The universe position of the map's camera; the map's origin where it has none.</summary>
        static double3 CameraPosition(ArcGISMapComponent map)
        {
            var camera = map.GetComponentInChildren<ArcGISCameraComponent>();
            return camera != null ? camera.GetComponent<HPTransform>().UniversePosition : map.View.GeographicToWorld(map.OriginPosition);
        }

        /// <summary>Lays the ground tile at elevation 0 (under the origin on a local map, under the camera on a global one), shown while the map is drawn.</summary>
        internal void PlaceGround(bool drawn)
        {
            var map = GetComponentInParent<ArcGISMapComponent>();
            if (_ground == null || map == null) return;
            _ground.gameObject.SetActive(drawn);
            var global = map.MapType == ArcGISMapType.Global;
            _laidFrom = CameraPosition(map);
            var under = global ? map.View.WorldToGeographic(_laidFrom) : map.OriginPosition;
            var universe = map.View.GeographicToWorld(new ArcGISPoint(under.X, under.Y, 0, under.SpatialReference));
            var enu = Geodesy.EnuRotation(universe, map.MapType);
            const float e = GroundExtent;
            var mesh = _ground.GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();
            if (global) (mesh.vertices, mesh.triangles) = Globe(universe, enu, Math.Max(0, under.Z));
            else (mesh.vertices, mesh.triangles) = (new[] { new Vector3(-e, 0, -e), new Vector3(-e, 0, e), new Vector3(e, 0, e), new Vector3(e, 0, -e) }, new[] { 0, 1, 2, 0, 2, 3 });
            _ground.UniversePosition = universe;
            _ground.UniverseRotation = enu.ToQuaternion();
            _ground.UpdateUnityTransformWorldSpace();
        }

        /// <summary>The ellipsoid about a universe point on it, in the point's east-up-north frame: the point and rings of spokes,
        /// out to the horizon seen from the altitude (at least the flat tile's reach, at most 85 degrees round the earth). Each
        /// vertex is a point of the tangent plane taken down to the ellipsoid along its normal.</summary>
        static (Vector3[], int[]) Globe(double3 centre, Quaterniond enu, double altitude)
        {
            var reach = Math.Tan(Math.Min(Math.Max(Math.Acos(Geodesy.A / (Geodesy.A + altitude)), GroundExtent / Geodesy.A), 85 * Math.PI / 180)) * Geodesy.A;
            var rings = new List<double>();
            for (var d = FirstRing; d < reach; d *= RingGrowth) rings.Add(d);
            rings.Add(reach);
            var vertices = new Vector3[1 + rings.Count * Spokes];
            var triangles = new List<int>();
            var back = enu.Inverse();
            for (var r = 0; r < rings.Count; r++)
                for (var s = 0; s < Spokes; s++)
                {
                    var angle = 2 * Math.PI * s / Spokes;
                    var onPlane = centre + enu * new double3(Math.Cos(angle) * rings[r], 0, Math.Sin(angle) * rings[r]);
                    var down = Geodesy.UniverseToGeographic(onPlane, ArcGISMapType.Global);
                    var local = back * (Geodesy.GeographicToUniverse(new ArcGISPoint(down.X, down.Y, 0, down.SpatialReference), ArcGISMapType.Global) - centre);
                    vertices[1 + r * Spokes + s] = new Vector3((float)local.x, (float)local.y, (float)local.z);
                    int here = 1 + r * Spokes + s, next = 1 + r * Spokes + (s + 1) % Spokes;
                    if (r == 0) triangles.AddRange(new[] { 0, next, here });
                    else triangles.AddRange(new[] { here - Spokes, next - Spokes, next, here - Spokes, next, here });
                }
            return (vertices, triangles.ToArray());
        }
    }
}
