// Stand-in for the Esri ArcGIS Maps SDK: the map component. It keeps the map's settings (origin,
// map type, basemap, elevation, layers, extent, key), places its HPRoot at the origin (world space
// is then east-up-north at the origin) and owns the view that converts coordinates. No tiles are
// fetched or drawn: a change of the map starts a draw that completes on the next frame, or once the
// basemap, layers and elevation that need sign-in have their portals' tokens.
using System;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Authentication;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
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

        public string APIKey { get; set; } = string.Empty;
        public bool MeshCollidersEnabled { get; set; }
        public bool EnableExtent { get; set; }
        public ArcGISExtentInstanceData Extent { get; set; }
        public ArcGISAuthenticationType BasemapAuthenticationType { get; set; }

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
            _drawPending = false;
            View.SetDrawStatus(ArcGISDrawStatus.Completed);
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

        private void PlaceRoot()
        {
            var root = GetComponent<HPRoot>() ?? gameObject.AddComponent<HPRoot>();
            var universeOrigin = View.GeographicToWorld(_originPosition);
            root.SetRootUniverse(universeOrigin, Geodesy.EnuRotation(universeOrigin, _mapType));
            GetComponentInChildren<ArcGISRendererComponent>(true)?.PlaceGround();
        }

        private void Changed()
        {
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
