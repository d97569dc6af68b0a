/*
 * Builds and maintains an ArcGIS map scene for the current project. On construction it starts a
 * coroutine that reads the project settings and subscribes to project and GIS-data events. If no
 * GIS data exists yet, it waits for authentication and asks the data controller to initialize;
 * otherwise it uses the data already there. New GIS data builds the map, scene anchor and camera,
 * while a project change only reconfigures the existing map. In both cases the layer and quality
 * settings are applied in a delayed coroutine that waits until the map's HPRoot has a non-identity
 * world matrix.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Authentication;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Elevation.Base;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.HPFramework;
using UnityEngine;

public class GisLayerController : IArcGisLayerController, IGisLayerController, IDisposable
{
    public readonly IMainToken MainToken;
    public readonly IProjectController ProjectController;
    public readonly IGisDataController DataController;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly IGisLayerAuth Auth;

    public readonly Google3dTilesLayer Google3dTilesLayer;

    /// <summary>
    /// ApplyProjectData overwrites these two fields. Together they decide the basemap and elevation
    /// sources and whether the map is local or global.
    /// </summary>
    [SerializeField] bool _useCustomGisData;
    [SerializeField] CustomGisData _customGisData;
    [SerializeField] ProjectGisData _projectGisData;
    
    /// <summary>
    /// Starting camera pose. ApplyProjectData replaces only longitude, latitude and altitude, so
    /// the rotation given here stays in effect.
    /// </summary>
    [SerializeField]
    VbTransform _camLocation = new VbTransform()
    {
        Position = new VbPosition(-74.05492401123047, 40.69124221801758, 3000),
        Rotation = new VbRotation(65, 68, 0)
    };

    readonly POILayer PoiLayer = new POILayer();
    readonly OsmBuildingsLayer BuildingLayer = new OsmBuildingsLayer();

    /// <summary>
    /// Per-layer ArcGIS definitions built by SetMapLayers. They are keyed by the project's GisLayer
    /// so that visibility and opacity events can find and edit the matching definition in place.
    /// </summary>
    readonly Dictionary<GisLayer, ArcGISLayerInstanceData> _arcGisLayers = new();
    readonly Dictionary<GisLayer, ArcGISElevationSourceInstanceData> _arcGisElevationLayers = new();
    
    GameObject _arcGISMapGameObject;
    ArcGISMapComponent _arcGISMapComponent;
    ArcGISCameraComponent _arcGISCameraComponent;
    /// <summary>
    /// Terrain source placed first in the elevation list. It is null when terrain is off, or when a
    /// custom basemap is used without a custom height map.
    /// </summary>
    ArcGISElevationSourceInstanceData? _baseElevation;

    public bool UseCustomBaseMap => _useCustomGisData && !string.IsNullOrEmpty(_customGisData.BaseMap);
    public bool UseCustomHeightMap => _useCustomGisData && !string.IsNullOrEmpty(_customGisData.Elevation);
    /// <summary>
    /// A custom basemap switches the map to a local scene with a bounded extent; otherwise the map
    /// is global.
    /// </summary>
    ArcGISMapType ViewMode => UseCustomBaseMap ? ArcGISMapType.Local : ArcGISMapType.Global;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action OnMapLoadTimeout = () => { }; 
    public event Action<ProjectData, bool> OnProjectDataChanged = (a, b) => { };
    public event Action<ProjectGisData> OnProjectGisDataCreated = a => { };
    public event Action<ProjectGisData> OnProjectGisDataSetup = a => { };
    public event Action<ArcGISMapComponent> OnGisMapCreated = a => { };
    
    /// <summary>
    /// Handles of pending delayed routines, kept so that a newer request can stop an older one
    /// before its action runs.
    /// </summary>
    Coroutine? _projectDataChangedRoutine;
    Coroutine? _projectGisDataCreatedRoutine;
    
    /// <summary>
    /// One realtime second between map-load checks, shared by all routines. A realtime wait is
    /// unaffected by Time.timeScale.
    /// </summary>
    static readonly WaitForSecondsRealtime MapLoadWait = new(1f);
    const float MaxMapLoadRetries = 10;
    
    public GisLayerController(
        IMainToken mainToken,
        IProjectController projectController,
        IGisDataController dataController,
        ICoroutineRunner coroutineRunner,
        IGisLayerAuth auth,
        Google3dTilesLayer google3dTilesLayer)
    {
        MainToken = mainToken;
        ProjectController = projectController;
        DataController = dataController;
        CoroutineRunner = coroutineRunner;
        Auth = auth;
        Google3dTilesLayer = google3dTilesLayer;
        CoroutineRunner.StartCoroutine(Initialize());
    }

    IEnumerator Initialize()
    {
        var projectData = ProjectController.ProjectData;
        // Without project data nothing is applied and no event is subscribed, so this instance
        // stays inactive.
        if (projectData == null)
            yield break;

        // Applied before any map is built, so that the camera position and custom-data flags are
        // ready when GisDataCreated runs Setup.
        ApplyProjectData(projectData);
        
        ProjectController.OnCurrentProjectUpdated += ProjectDataChanged;
        DataController.OnDataCreated += GisDataCreated;
        DataController.OnLayersChanged += SetMapLayers;
        DataController.OnOsmBuildingsChanged += SetLayers;
        DataController.OnGoogle3dTilesChanged += SetLayers;
        DataController.OnTerrainElevationChanged += SetElevation;
        DataController.OnBaseMapChanged += SetBaseMap;
        DataController.OnQualityChanged += SetQuality;
        DataController.OnLayerVisibleChanged += SetLayerVisible;
        DataController.OnLayerOpacityChanged += SetLayerOpacity;
        
        var gisData = DataController.ProjectGisData;
        if (gisData == null)
        {
            // Only a project with a guid asks for data creation. It polls once per frame until the
            // main token reports authentication. If the data controller then raises OnDataCreated,
            // the subscription above hands the data to GisDataCreated.
            if (ProjectController.ProjectDataGuid != null)
            {
                while (!MainToken.IsAuthenticated())
                    yield return null;

                DataController.Initialize();
            }
        }
        else
        {
            GisDataCreated(gisData);
        }
    }
    
    /// <summary>
    /// Detaches every handler that Initialize attached, so the project and data controllers stop
    /// calling into this instance.
    /// </summary>
    public void Dispose()
    {
        ProjectController.OnCurrentProjectUpdated -= ProjectDataChanged;
        DataController.OnDataCreated -= GisDataCreated;
        DataController.OnLayersChanged -= SetMapLayers;
        DataController.OnOsmBuildingsChanged -= SetLayers;
        DataController.OnGoogle3dTilesChanged -= SetLayers;
        DataController.OnTerrainElevationChanged -= SetElevation;
        DataController.OnBaseMapChanged -= SetBaseMap;
        DataController.OnQualityChanged -= SetQuality;
        DataController.OnLayerVisibleChanged -= SetLayerVisible;
        DataController.OnLayerOpacityChanged -= SetLayerOpacity;
    }

    void ApplyProjectData(ProjectData projectData)
    {
        _camLocation.Position.Longitude = projectData.longitude;
        _camLocation.Position.Latitude = projectData.latitude;
        _camLocation.Position.Altitude = projectData.altitude;
        
        _useCustomGisData = projectData.useCustomGisData;
        _customGisData = projectData.customGisData;
    }

    /// <summary>
    /// The previous routine is stopped rather than queued, so only the latest request's action
    /// runs. For example, two project changes within a second leave only the second one's layer
    /// setup pending.
    /// </summary>
    void RunRoutine(ref Coroutine? coroutineHandle, Action action)
    {
        if (coroutineHandle != null)
        {
            CoroutineRunner.StopCoroutine(coroutineHandle);
        }
        
        coroutineHandle = CoroutineRunner.StartCoroutine(DelayedRoutine(action));
    }
    
    /// <summary>
    /// Waits one second, then checks the HPRoot once per second until its world matrix is no longer
    /// identity. The longest wait is eleven seconds: the first second plus ten retries, after which
    /// the counter reaches 10, OnMapLoadTimeout fires and the action never runs.
    /// </summary>
    IEnumerator DelayedRoutine(Action action)
    {
        yield return MapLoadWait;

        var mapLoadRetries = 0;
        var hpRoot = _arcGISMapComponent.GetComponent<HPRoot>();
        while (hpRoot.WorldMatrix.Equals(Unity.Mathematics.double4x4.identity))
        {
            if (mapLoadRetries >= MaxMapLoadRetries)
            {
                OnMapLoadTimeout();
                yield break;
            }
            
            yield return MapLoadWait;
            mapLoadRetries++;
        }
        
        // One more frame passes after the matrix changes before the action runs.
        yield return null;
        action();
    }
    
    void GisDataCreated(ProjectGisData projectGisData)
    {
        // Stored before Setup because ConfigureMap reads _projectGisData for the basemap and
        // elevation.
        _projectGisData = projectGisData;
        Setup();
        // Quality, layers and the setup, created and map-created events wait for the map to load.
        // A timeout leaves all of them unapplied and unraised.
        RunRoutine(ref _projectGisDataCreatedRoutine, () =>
        {
            SetQuality(_projectGisData);
            SetMapLayers(_projectGisData);
            OnProjectGisDataSetup(_projectGisData);
            OnProjectGisDataCreated(projectGisData);
            OnGisMapCreated(_arcGISMapComponent);
        });
    }

    void ProjectDataChanged(ProjectData projectData, bool isLocal)
    {
        // Unlike data creation, a project change reconfigures the existing map rather than
        // creating a new map and camera; before the map exists, the change is only kept for its
        // creation.
        CleanUp();
        ApplyProjectData(projectData);
        if (_arcGISMapComponent == null)
            return;
        SetupMap();
        RunRoutine(ref _projectDataChangedRoutine, () =>
        {
            SetQuality(_projectGisData);
            SetMapLayers(_projectGisData);
            OnProjectGisDataSetup(_projectGisData);
            OnProjectDataChanged(projectData, isLocal);
        });
    }

    public void CleanUp()
    {
    }

    /// <summary>
    /// CreateMap must come first, because ConfigureMap, CreateSceneAnchor and CreateCamera all use
    /// the map component it creates and publishes through GisExtensions.
    /// </summary>
    public void Setup()
    {
        var position = _camLocation.Position.ToArcGISPoint();
        var rotation = _camLocation.Rotation.ToArcGISRotation();
        CreateMap();
        ConfigureMap(position);
        CreateSceneAnchor();
        CreateCamera(position, rotation);
    }

    void RestoreCameraLocation()
    {
        if (!ProjectController.ProjectData.hasCameraTransform)
            return;
                
        var loc = Camera.main!.GetComponent<ArcGISLocationComponent>();
        ProjectController.ProjectData.transform.Apply(loc, true);
    }
    
    /// <summary>
    /// Reapplies origin, basemap, elevation and extent to the existing map without touching the
    /// camera or the anchor.
    /// </summary>
    public void SetupMap()
    {
        var position = _camLocation.Position.ToArcGISPoint();
        ConfigureMap(position);
    }
    
    /// <summary>
    /// A custom height map wins when set. The default elevation is used only when neither custom
    /// source applies. A custom basemap with no height map therefore gets no base terrain. With
    /// terrain off, no base source is set at all.
    /// </summary>
    void SetElevation(ProjectGisData data)
    {
        if (_arcGISMapComponent == null)
            return;

        _baseElevation = null;
        if (data.TerrainElevation)
        {
            if (UseCustomHeightMap)
            {
                // The same trimmed string is given to the instance data and to Auth, so the
                // authentication setup matches the source the map loads.
                var source = _customGisData.Elevation.Trim();
                _baseElevation = new ArcGISElevationSourceInstanceData
                {
                    Name = "Custom Elevation",
                    Source = source,
                    IsEnabled = true,
                    Type = ArcGISElevationSourceType.WorldElevation3D,
                    AuthenticationType = ArcGISAuthenticationType.OAuth2UsingPKCE,
                };
                Auth.ConfigureForSource(source);
            }
            else if (!UseCustomBaseMap)
            {
                _baseElevation = ArcGISMapComponent.DefaultElevationSourceData;
                _baseElevation.IsEnabled = true;
            }
        }
        
        SetElevationLayers(data);
    }
    
    void SetBaseMap(ProjectGisData data)
    {
        if (_arcGISMapComponent == null)
            return;
        
        if (UseCustomBaseMap)
        {
            var source = _customGisData.BaseMap.Trim();
            Auth.ConfigureForSource(source);
            // The match ignores case: a source ending in ".VTPK" or containing "vectortileserver"
            // becomes a vector tile layer, and anything else becomes an image layer.
            var type = source.Contains(".vtpk", StringComparison.OrdinalIgnoreCase) || source.Contains("VectorTileServer", StringComparison.OrdinalIgnoreCase)
                ? BasemapTypes.VectorTileLayer
                : BasemapTypes.ImageLayer;
            _arcGISMapComponent.BasemapAuthenticationType = ArcGISAuthenticationType.OAuth2UsingPKCE;
            _arcGISMapComponent.SetBasemapSourceAndType(source, type);
        }
        else
        {
            // Named basemaps authenticate with the API key. A layer type outside the three listed
            // falls back to Basemap.
            var baseMapData = NamedResources.GetBaseMapData(data.BaseMap);
            var type = baseMapData.BaseMapLayerType switch
            {
                BaseMapLayerType.ArcGISBaseMapLayer => BasemapTypes.Basemap,
                BaseMapLayerType.ArcGISImageLayer => BasemapTypes.ImageLayer,
                BaseMapLayerType.ArcGISVectorTileLayer => BasemapTypes.VectorTileLayer,
                _ => BasemapTypes.Basemap
            };
            _arcGISMapComponent.BasemapAuthenticationType = ArcGISAuthenticationType.APIKey;
            _arcGISMapComponent.SetBasemapSourceAndType(baseMapData.Url, type);
        }
        
        // Operational layers are rebuilt here too. After ConfigureMap clears the dictionaries,
        // this leaves only the buildings and 3D tiles layers until SetMapLayers runs.
        SetLayers(data);
    }

    /// <summary>
    /// Rebuilds the whole layer list. It starts with the OSM buildings and Google 3D tiles layers,
    /// where they exist, with visibility taken from the project flags. The project layers follow. A
    /// project layer with the same Source and Type as an entry already listed removes that entry
    /// and is appended at the end.
    /// </summary>
    void SetLayers(ProjectGisData data)
    {
        var layers = new List<ArcGISLayerInstanceData>();
        if (BuildingLayer.Layer != null)
        {
            BuildingLayer.Layer.IsVisible = data.UseOsmBuildings;
            layers.Add(BuildingLayer.Layer);
        }
        if (Google3dTilesLayer.Layer != null)
        {
            Google3dTilesLayer.Layer.IsVisible = data.UseGoogle3dTiles;
            layers.Add(Google3dTilesLayer.Layer);
        }

        foreach (var layer in _arcGisLayers.Values)
        {
            var index = layers.FindIndex(l => l.Source == layer.Source && l.Type == layer.Type);
            if (index != -1)
                layers.RemoveAt(index);
            layers.Add(layer);
        }

        _arcGISMapComponent.Layers = layers;
    }

    /// <summary>
    /// A fresh elevation object is built each time. With terrain off it has no sources, so visible
    /// project elevation layers are dropped as well.
    /// </summary>
    void SetElevationLayers(ProjectGisData data)
    {
        var mapElevation = new ArcGISMapElevationInstanceData();
        if (data.TerrainElevation)
        {
            if (_baseElevation != null)
                mapElevation.ElevationSources.Add(_baseElevation);
            
            foreach (var layer in _arcGisElevationLayers.Values)
            {
                mapElevation.ElevationSources.Add(layer);
            }
        }
        _arcGISMapComponent.MapElevation = mapElevation;
    }
    
    /// <summary>
    /// Quality 0 and 1 scale the camera to 0.2 and 0.4. A value of 2, or any other value including
    /// negatives, uses 1.
    /// </summary>
    void SetQuality(ProjectGisData data)
    {
        switch (data.Quality)
        {
            case 0:
                _arcGISCameraComponent.qualityScalingFactor = 0.2f;
                break;
            
            case 1:
                _arcGISCameraComponent.qualityScalingFactor = 0.4f;
                break;
            
            case 2:
            default:
                _arcGISCameraComponent.qualityScalingFactor = 1f;
                break;
        }
    }
    
    /// <summary>
    /// Map layers are searched first, then elevation layers. A GisLayer found in neither, such as
    /// one skipped for an empty source, is ignored. For elevation, visibility is expressed by
    /// enabling or disabling the source.
    /// </summary>
    void SetLayerVisible(GisLayer gisLayer)
    {
        if (_arcGISMapComponent == null)
            return;
        
        if (_arcGisLayers.TryGetValue(gisLayer, out var arcGISLayerInstanceData))
        {
            arcGISLayerInstanceData.IsVisible = gisLayer.Visible;
            SetLayers(_projectGisData);
        }
        else if (_arcGisElevationLayers.TryGetValue(gisLayer, out var arcGISElevationSourceInstanceData))
        {
            arcGISElevationSourceInstanceData.IsEnabled = gisLayer.Visible;
            SetElevationLayers(_projectGisData);
        }
    }
    
    /// <summary>
    /// Only map layers carry opacity, so opacity changes on elevation layers do nothing here.
    /// </summary>
    void SetLayerOpacity(GisLayer gisLayer)
    {
        if (_arcGISMapComponent == null)
            return;
        
        if (_arcGisLayers.TryGetValue(gisLayer, out var arcGISLayerInstanceData))
        {
            arcGISLayerInstanceData.Opacity = gisLayer.Opacity;
            SetLayers(_projectGisData);
        }
    }

    /// <summary>
    /// Requires a main camera and a prior CreateMap. The camera is reparented under the map without
    /// keeping its world pose, then placed by geographic position and rotation through
    /// ArcGISLocationComponent.
    /// </summary>
    void CreateCamera(ArcGISPoint position, ArcGISRotation rotation)
    {
        var cam = Camera.main!.gameObject;
        cam.transform.SetParent(GisExtensions.ArcGISMapComponent.transform, false);
        
        var locCom = cam.AddComponent<ArcGISLocationComponent>();
        locCom.Position = position;
        locCom.Rotation = rotation;
        
        _arcGISCameraComponent = cam.AddComponent<ArcGISCameraComponent>();

        cam.AddComponent<VBArcGISCameraComponent>();
        var camController = cam.AddComponent<VBArcGISCameraControllerComponent>();
        camController.MaxSpeed = 2000000;
        camController.MinSpeed = 33;
    }

    /// <summary>
    /// The container is published through GisExtensions so other code can parent scene objects
    /// under the map.
    /// </summary>
    void CreateSceneAnchor()
    {
        var anchors = new GameObject("ArcGisSceneAnchors");
        GisExtensions.HPRootContainerTransform = anchors.transform;
        GisExtensions.HPRootContainerTransform.SetParent(GisExtensions.ArcGISMapComponent.transform, false);
        GisExtensions.HPRootContainerTransform.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// The component and HPRoot are published as static references on GisExtensions, and each call
    /// replaces them. DelayedRoutine polls this same object's HPRoot.
    /// </summary>
    void CreateMap()
    {
        _arcGISMapGameObject = new GameObject("ArcGISMapController");
        _arcGISMapComponent = _arcGISMapGameObject.AddComponent<ArcGISMapComponent>();
        _arcGISMapComponent.APIKey = LorsaniaCloud.GisApiKey;
        _arcGISMapComponent.MeshCollidersEnabled = true;
        GisExtensions.ArcGISMapComponent = _arcGISMapComponent;
        GisExtensions.HPRoot = _arcGISMapGameObject.GetComponent<HPRoot>();
    }
    
    /// <summary>
    /// The origin takes the camera's longitude and latitude with altitude 0. Existing layers,
    /// elevation and definitions are cleared first so nothing from the previous configuration
    /// survives.
    /// </summary>
    void ConfigureMap(ArcGISPoint position)
    {
        _arcGISMapComponent.Layers = null;
        _arcGISMapComponent.MapElevation = null;
        _arcGISMapComponent.OriginPosition = new ArcGISPoint(position.X, position.Y, 0, position.SpatialReference);
        _baseElevation = null;
        _arcGisLayers.Clear();
        _arcGisElevationLayers.Clear();
        SetBaseMap(_projectGisData);
        SetElevation(_projectGisData);
        SetMapExtent();
    }

    /// <summary>
    /// A local map gets a circular extent centred on the origin, with both dimensions set to
    /// 100000. A global map has its extent disabled.
    /// </summary>
    void SetMapExtent()
    {
        _arcGISMapComponent.MapType = ViewMode;
        if (ViewMode == ArcGISMapType.Local)
        {
            _arcGISMapComponent.Extent = new ArcGISExtentInstanceData
            {
                ExtentShape = MapExtentShapes.Circle,
                GeographicCenter = _arcGISMapComponent.OriginPosition.ToInstanceData(),
                ShapeDimensions = new Unity.Mathematics.double2(100000, 100000),
            };
            _arcGISMapComponent.EnableExtent = true;
        }
        else
        {
            _arcGISMapComponent.EnableExtent = false;
        }
    }
    
    void SetMapLayers(ProjectGisData data)
    {
        // A copy is sorted by Order in descending order, so orders 1, 3, 2 are processed as 3, 2,
        // 1.
        var layers = new List<GisLayer>(data.Layers);
        layers.Sort((x, y) => y.Order.CompareTo(x.Order));
        
        // Clearing first means layers removed from the project disappear. Dictionary.Add throws if
        // the same GisLayer key occurs twice in data.Layers.
        _arcGisLayers.Clear();
        _arcGisElevationLayers.Clear();
        for (var index = 0; index < layers.Count; index++)
        {
            var layer = layers[index];
            if (string.IsNullOrEmpty(layer.Source))
                continue;

            var source = layer.Source.Trim();
            
            // Only secure URL layers configure Auth. A secure non-URL layer still receives the
            // OAuth authentication type below.
            if (layer.IsUrl && layer.IsSecure)
            {
                Auth.ConfigureForSource(source);
            }
            
            // Both elevation kinds become WorldElevation3D sources. Their visibility maps to
            // IsEnabled.
            if (layer.LayerType is VBLayerTypes.ElevationLayer or VBLayerTypes.ArcGisElevation)
            {
                _arcGisElevationLayers.Add(layer, new ArcGISElevationSourceInstanceData
                {
                    Type = ArcGISElevationSourceType.WorldElevation3D,
                    Name = layer.Name,
                    Source = source,
                    IsEnabled = layer.Visible,
                    AuthenticationType = layer.IsSecure ? ArcGISAuthenticationType.OAuth2UsingPKCE : ArcGISAuthenticationType.APIKey
                });
            }
            else
            {
                _arcGisLayers.Add(layer, new ArcGISLayerInstanceData()
                {
                    // A kind the map names alike maps by name; the others (imagery, 3D tiles) load as generic layers.
                    Type = Enum.TryParse(layer.LayerType.ToString(), out LayerTypes type) ? type : LayerTypes.ArcGISGenericLayer,
                    Name = layer.Name,
                    Source = source,
                    Opacity = layer.Opacity,
                    IsVisible = layer.Visible,
                    AuthenticationType = layer.IsSecure ? ArcGISAuthenticationType.OAuth2UsingPKCE : ArcGISAuthenticationType.APIKey
                });
            }
        }

        // Both lists are rebuilt only after the dictionaries are fully filled.
        SetLayers(data);
        SetElevationLayers(data);
    }
}
