// Stand-in for the Esri ArcGIS Maps SDK: the map component. It keeps the map's settings (origin,
// map type, basemap, elevation, layers, extent, key), places its HPRoot at the origin (world space
// is then east-up-north at the origin) and owns the view that converts coordinates. No tiles are
// fetched or drawn: a change of the map starts a draw that completes once the basemap, layers and
// elevation that need sign-in have their portals' tokens and the basemap's host has answered its
// request. A basemap whose host answers with an error or not at all leaves the map undrawn: its
// root stays at identity and its ground tile hidden.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Authentication;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Elevation.Base;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.GameEngine.MapView;
using Esri.GameEngine.View;
using Esri.HPFramework;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HPRoot))]
    public class ArcGISMapComponent : MonoBehaviour
    {
        private ArcGISPoint _originPosition = new ArcGISPoint(0, 0, 0, ArcGISSpatialReference.WGS84());
        private ArcGISMapType _mapType = ArcGISMapType.Global;
        private ArcGISView _view;
        private string _basemap = string.Empty;
        private BasemapTypes _basemapType = BasemapTypes.Basemap;
        private List<ArcGISLayerInstanceData> _layers = new List<ArcGISLayerInstanceData>();
        private ArcGISMapElevationInstanceData _mapElevation = new ArcGISMapElevationInstanceData();
        private bool _drawPending;
        private bool _meshCollidersEnabled;
        private string _drawnBasemap;
        private (string Source, Task<bool> Answered) _basemapRequest;
        private static readonly HttpClient s_Http = new HttpClient();

        public string APIKey { get; set; } = string.Empty;

        /// <summary>Gives the map's tiles mesh colliders, so rays cast with Physics hit the map.</summary>
        public bool MeshCollidersEnabled
        {
            get => _meshCollidersEnabled;
            set
            {
                _meshCollidersEnabled = value;
                GetComponentInChildren<ArcGISRendererComponent>(true)?.SetColliders(value);
            }
        }
        public bool EnableExtent { get; set; }
        public ArcGISExtentInstanceData Extent { get; set; }
        public ArcGISAuthenticationType BasemapAuthenticationType { get; set; }

        /// <summary>Stand-in only: the basemap has been had and the root placed.</summary>
        internal bool Drawn => _drawnBasemap != null;

        public ArcGISView View => _view ??= new ArcGISView(new ArcGISMap(_mapType));

        public ArcGISPoint OriginPosition
        {
            get => _originPosition;
            set
            {
                _originPosition = value;
                PlaceRoot();
                Changed();
            }
        }

        public ArcGISMapType MapType
        {
            get => _mapType;
            set
            {
                if (_mapType == value) return;
                // Universe space changes meaning with the map type, so located objects keep their
                // geographic positions and are placed again.
                var locations = GetComponentsInChildren<ArcGISLocationComponent>(true);
                var kept = new (ArcGISPoint, ArcGISRotation)[locations.Length];
                for (var i = 0; i < locations.Length; i++)
                    kept[i] = (locations[i].Position, locations[i].Rotation);

                _mapType = value;
                View.Map.MapType = value;
                PlaceRoot();

                for (var i = 0; i < locations.Length; i++)
                {
                    if (kept[i].Item1 == null) continue;
                    locations[i].Position = kept[i].Item1;
                    locations[i].Rotation = kept[i].Item2;
                    locations[i].StartSync();
                    locations[i].HpTransform.UpdateUnityTransformWorldSpace();
                }
                Changed();
            }
        }

        public string Basemap
        {
            get => _basemap;
            set
            {
                _basemap = value ?? string.Empty;
                Changed();
            }
        }

        public BasemapTypes BasemapType
        {
            get => _basemapType;
            set
            {
                _basemapType = value;
                Changed();
            }
        }

        public List<ArcGISLayerInstanceData> Layers
        {
            get => _layers;
            set
            {
                _layers = value ?? new List<ArcGISLayerInstanceData>();
                Changed();
            }
        }

        public ArcGISMapElevationInstanceData MapElevation
        {
            get => _mapElevation;
            set
            {
                _mapElevation = value ?? new ArcGISMapElevationInstanceData();
                Changed();
            }
        }

        /// <summary>A new copy each call: the world terrain elevation service, not yet enabled.</summary>
        public static ArcGISElevationSourceInstanceData DefaultElevationSourceData => new ArcGISElevationSourceInstanceData
        {
            Name = "Terrain 3D",
            Source = "https://elevation3d.arcgis.com/arcgis/rest/services/WorldElevation3D/Terrain3D/ImageServer",
            Type = ArcGISElevationSourceType.WorldElevation3D,
            IsEnabled = false,
            AuthenticationType = ArcGISAuthenticationType.None
        };

        /// <summary>The portal a service belongs to: the scheme and host (with port) of its URL.</summary>
        public static string GetPortalURLFromServiceURL(string serviceURL)
        {
            if (!Uri.TryCreate(serviceURL?.Trim(), UriKind.Absolute, out var uri))
                return string.Empty;
            return uri.GetLeftPart(UriPartial.Authority);
        }

        public void SetBasemapSourceAndType(string source, BasemapTypes type)
        {
            _basemap = source ?? string.Empty;
            _basemapType = type;
            Changed();
        }

        protected virtual void Awake()
        {
            if (!TryGetComponent(out HPRoot _))
                gameObject.AddComponent<HPRoot>();
            if (GetComponentInChildren<ArcGISRendererComponent>(true) == null)
            {
                var renderer = new GameObject("ArcGISRenderer");
                renderer.transform.SetParent(transform, false);
                renderer.AddComponent<ArcGISRendererComponent>();
            }
        }

        protected virtual void Update()
        {
            if (!_drawPending || !SignedIn()) return;
            if (_drawnBasemap != _basemap)
            {
                if (_basemapRequest.Answered == null || _basemapRequest.Source != _basemap)
                    _basemapRequest = (_basemap, Answers(_basemap));
                if (!_basemapRequest.Answered.IsCompleted) return;
                var answered = _basemapRequest.Answered.Result;
                _basemapRequest = default;
                if (!answered)
                {
                    _drawPending = false;
                    return;
                }
                _drawnBasemap = _basemap;
                PlaceRoot();
            }
            _drawPending = false;
            View.SetDrawStatus(ArcGISDrawStatus.Completed);
        }

        /// <summary>Whether the basemap can be had: none, a file that exists, or a service whose host answers its request with success.</summary>
        private static async Task<bool> Answers(string source)
        {
            if (string.IsNullOrWhiteSpace(source)) return true;
            if (!Uri.TryCreate(source.Trim(), UriKind.Absolute, out var uri)) return false;
            if (uri.IsFile) return File.Exists(uri.LocalPath);
            try
            {
                using var response = await s_Http.GetAsync(StandInHosts.Map(uri), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) Debug.LogWarning($"Basemap {source}: {(int)response.StatusCode} {response.ReasonPhrase}");
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Basemap {source}: {e.Message}");
                return false;
            }
        }

        private bool SignedIn()
        {
            var auth = Esri.GameEngine.ArcGISRuntimeEnvironment.AuthenticationManager;
            var signedIn = BasemapAuthenticationType != ArcGISAuthenticationType.OAuth2UsingPKCE || auth.SignedIn(_basemap);
            foreach (var layer in _layers)
                if (layer != null && layer.IsVisible && layer.AuthenticationType == ArcGISAuthenticationType.OAuth2UsingPKCE) signedIn &= auth.SignedIn(layer.Source);
            foreach (var source in _mapElevation.ElevationSources)
                if (source.IsEnabled && source.AuthenticationType == ArcGISAuthenticationType.OAuth2UsingPKCE) signedIn &= auth.SignedIn(source.Source);
            return signedIn;
        }

        /// <summary>Places the root at the origin once the map is drawn; an undrawn map's root stays at identity.</summary>
        private void PlaceRoot()
        {
            var root = GetComponent<HPRoot>() ?? gameObject.AddComponent<HPRoot>();
            var drawn = Drawn;
            var universeOrigin = View.GeographicToWorld(_originPosition);
            root.SetRootUniverse(drawn ? universeOrigin : default, drawn ? Geodesy.EnuRotation(universeOrigin, _mapType) : Quaterniond.Identity);
            GetComponentInChildren<ArcGISRendererComponent>(true)?.PlaceGround(drawn);
        }

        private void Changed()
        {
            if (_drawnBasemap != null && _drawnBasemap != _basemap)
            {
                _drawnBasemap = null;
                PlaceRoot();
            }
            View.SetAttributionText(Attribution());
            View.SetDrawStatus(ArcGISDrawStatus.InProgress);
            _drawPending = true;
        }

        /// <summary>The hosts of the basemap and of the visible layers, as the credit line.</summary>
        private string Attribution()
        {
            var hosts = new List<string>();
            void Add(string source)
            {
                if (Uri.TryCreate(source?.Trim(), UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) && !hosts.Contains(uri.Host))
                    hosts.Add(uri.Host);
            }
            Add(_basemap);
            foreach (var layer in _layers)
                if (layer != null && layer.IsVisible)
                    Add(layer.Source);
            return string.Join(", ", hosts);
        }
    }
}
