/*
 * Builds an ArcGIS globe at runtime and lets callers move a project location marker on it. Awake
 * creates the map first, because the main camera and the ProjectLocation object are both parented
 * under the map's transform, then places camera and marker at the default point. The map component
 * and its HPRoot are published through GisExtensions, where ProjectControllerPC finds the map to
 * destroy it. Positions are ArcGISPoints with X as longitude and Y as latitude; the setters keep
 * each point's altitude and spatial reference.
 */
using VALVIDEX.Placement;
using VALVIDEX.Utility;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.HPFramework;
using UnityEngine;
using Zenject;

public class ProjectLocationMapArcGIS : MonoBehaviour, IProjectLocationMapPC
{
	public const string PrefabResourcePath = "ProjectLocationMapArcGIS";

	[SerializeField] private ArcGISMapType _viewMode;
	[SerializeField] private GlobeMapCameraController _globeMapCameraController;

	[Space]
	[SerializeField] private ArcGISMapComponent _arcGISMapComponent;
	[SerializeField] private ArcGISLocationComponent _cameraLocation;
	[SerializeField] private ArcGISLocationComponent _projectLocation;

	[Inject] public readonly ITerrainRaycaster ArcGisRaycaster;

	private HPRoot _mapRoot;
	private Transform _projectLocationTransform;

	/// <summary>
	/// Starting camera altitude, placed over the default point by Awake.
	/// </summary>
	private double _defaultCameraAltitude = 10000;
	private ArcGISPoint _mapPoint = new ArcGISPoint(131.0368291, -25.3471011, 0, ArcGISSpatialReference.WGS84());

	public Camera Camera => Camera.main;
	public bool ClickToSetLocation { get; private set; } = false;


	protected virtual void Awake()
	{
		CreateMap(_mapPoint);
		CreateCamera(_mapPoint, _defaultCameraAltitude);
		CreateProjectLocation(_mapPoint);
	}

	public bool SetProjectLocation(Ray ray)
	{
		// A miss returns false and leaves the project location unchanged.
		var hit = ArcGisRaycaster.RayCast(ray);
		if (!hit.IsValid)
			return false;

		var position = hit.Point.ToUniversePosition().ToArcGISPoint();
		_projectLocation.Position = position;
		return true;
	}

	public void GetProjectLocation(out Vector3 worldPosition)
	{
		worldPosition = _projectLocationTransform.position;
	}
	public void GetProjectLocation(out double latitude, out double longitude)
	{
		var position = _projectLocation.Position;
		latitude = position.Y;
		longitude = position.X;
	}
	/// <summary>
	/// Only latitude and longitude change. With moveCamera the camera goes to the same latitude and
	/// longitude at its current altitude, so its position stays at the same height over the new
	/// marker position.
	/// </summary>
	public void SetProjectLocation(double latitude, double longitude, bool moveCamera)
	{
		var position = _projectLocation.Position;
		_projectLocation.Position = new ArcGISPoint(longitude, latitude, position.Z, position.SpatialReference);
		if (!moveCamera)
			return;
		position = _cameraLocation.Position;
		_cameraLocation.Position = new ArcGISPoint(longitude, latitude, position.Z, position.SpatialReference);
	}
	public void SetCameraAltitude(double altitude)
	{
		var position = _cameraLocation.Position;
		_cameraLocation.Position = LatLonAlt(position, altitude);
	}
	/// <summary>
	/// Keeps X, Y and the spatial reference and replaces only Z. For example, the default point at
	/// altitude 0 with altitude 10000 gives the starting camera position.
	/// </summary>
	public static ArcGISPoint LatLonAlt(ArcGISPoint point, double altitude)
	{
		return new ArcGISPoint(point.X, point.Y, altitude, point.SpatialReference);
	}

	private void CreateMap(ArcGISPoint position)
	{
		var mapGameObject = new GameObject("ArcGISMapController");
		_arcGISMapComponent = mapGameObject.AddComponent<ArcGISMapComponent>();
		_arcGISMapComponent.MeshCollidersEnabled = true;
		_arcGISMapComponent.OriginPosition = position;
		_arcGISMapComponent.BasemapType = BasemapTypes.ImageLayer;
		_arcGISMapComponent.Basemap = "https://ibasemaps-api.arcgis.com/arcgis/rest/services/World_Imagery/MapServer";
		_arcGISMapComponent.MapElevation = new ArcGISMapElevationInstanceData
		{
			ElevationSources = { ArcGISMapComponent.DefaultElevationSourceData }
		};
		_arcGISMapComponent.MapType = _viewMode;
		_arcGISMapComponent.EnableExtent = false;

		_mapRoot = _arcGISMapComponent.GetComponent<HPRoot>();

		// Set singleton component and root reference.
		GisExtensions.ArcGISMapComponent = _arcGISMapComponent;
		GisExtensions.HPRoot = _mapRoot;
	}
	private void CreateCamera(ArcGISPoint position, double altitude)
	{
		// With worldPositionStays false, the camera keeps its local transform values under the map
		// rather than its world position.
		Camera.transform.SetParent(_arcGISMapComponent.transform, false);
		var camera = Camera.gameObject;
		_cameraLocation = camera.AddComponent<ArcGISLocationComponent>();
		var cameraPosition = LatLonAlt(position, altitude);
		_cameraLocation.Position = cameraPosition;
		// The globe camera controller receives the same location component that SetCameraAltitude
		// and SetProjectLocation move.
		_globeMapCameraController.cameraLocation = _cameraLocation;
		camera.AddComponent<ArcGISCameraComponent>();
		camera.AddComponent<ArcGISRebaseComponent>();
	}
	private void CreateProjectLocation(ArcGISPoint position)
	{
		var locationGameObject = new GameObject("ProjectLocation");
		locationGameObject.transform.SetParent(_arcGISMapComponent.transform, false);
		_projectLocation = locationGameObject.AddComponent<ArcGISLocationComponent>();
		_projectLocation.Position = position;
		_projectLocationTransform = _projectLocation.transform;
	}

	public void SetBaseMap(string url, BaseLayerData layerData)
	{
		// Unknown types fall back to Basemap.
		BasemapTypes basemapType = layerData.BaseMapLayerType switch
		{
			BaseMapLayerType.ArcGISBaseMapLayer => BasemapTypes.Basemap,
			BaseMapLayerType.ArcGISImageLayer => BasemapTypes.ImageLayer,
			BaseMapLayerType.ArcGISVectorTileLayer => BasemapTypes.VectorTileLayer,
			_ => BasemapTypes.Basemap
		};

		// The source URL and basemap type are replaced together.
		_arcGISMapComponent.SetBasemapSourceAndType(url, basemapType);
	}
}
