/*
 * Owns the project's GIS state. Creation, terrain normals and the layer list are replicated:
 * changes to them go out as events, and the registered callbacks apply them to ProjectGisData when
 * the events come back. Device-local settings are written straight to ProjectGisData, saved
 * through IGisPrefs and announced through C# events. Every public mutator does nothing until a
 * creation event has produced ProjectGisData.
 */
using System;
using System.Collections.Generic;

public class GisDataController : IGisDataController, IDisposable {
    public readonly IProjectDataProvider ProjectDataProvider;
    public readonly IEventSourcingApi EventSourcingApi;
    public readonly IGisPrefs GisPrefs;

    public ProjectGisData ProjectGisData { get; private set; }

    /// <summary>
    /// The empty default delegates let the events be invoked without a null check when nothing has
    /// subscribed.
    /// </summary>
    public event Action<ProjectGisData> OnDataCreated = delegate { };
    public event Action<ProjectGisData> OnTerrainNormalsChanged = delegate { };
    public event Action<ProjectGisData> OnLayersChanged = delegate { };

    public event Action<ProjectGisData> OnOsmBuildingsChanged = delegate { };
    public event Action<ProjectGisData> OnGoogle3dTilesChanged = delegate { };
    public event Action<ProjectGisData> OnTerrainElevationChanged = delegate { };
    public event Action<ProjectGisData> OnBaseMapChanged = delegate { };
    public event Action<float> OnGlobalImageryOpacityChanged = delegate { };
    public event Action<float> OnBaseMapOpacityChanged = delegate { };
    public event Action<ProjectGisData> OnQualityChanged = delegate { };
    public event Action<GisLayer> OnLayerVisibleChanged = delegate { };
    public event Action<GisLayer> OnLayerOpacityChanged = delegate { };

    public GisDataController(IProjectDataProvider projectDataProvider, IEventSourcingApi eventSourcingApi, IGisPrefs gisPrefs) {
        ProjectDataProvider = projectDataProvider;
        EventSourcingApi = eventSourcingApi;
        GisPrefs = gisPrefs;

        // The callbacks are registered before PlayCurrentForObjectType, so events played for the
        // "gis" type reach these handlers.
        EventSourcingApi.Callbacks.Add<GisCreateData>(GisCreated);
        EventSourcingApi.Callbacks.Add<GisNormalsData>(GisNormals);
        EventSourcingApi.Callbacks.Add<GisLayersData>(GisLayers);

        EventSourcingApi.PlayCurrentForObjectType("gis");
    }

    /// <summary>
    /// Removes only the event-sourcing callbacks. Subscribers to this class's C# events are left
    /// attached.
    /// </summary>
    public void Dispose() {
        EventSourcingApi.Callbacks.Remove<GisCreateData>();
        EventSourcingApi.Callbacks.Remove<GisNormalsData>();
        EventSourcingApi.Callbacks.Remove<GisLayersData>();
    }

    /// <summary>
    /// Does not set ProjectGisData itself. The same new GUID is used as the event's object id and
    /// as the data's GUID, and ProjectGisData appears only when GisCreated handles the event.
    /// </summary>
    public void Initialize() {
        if (ProjectGisData != null)
            return;

        var guid = Guid.NewGuid().ToString();
        var gisData = new GisCreateData {
            GUID = guid,
        };
        EventSourcingApi.SendEvent(guid, gisData);
    }

    /// <summary>
    /// Loads the prefs for the current gis data from storage and updates them via using a mutation function
    /// </summary>
    /// <param name="mutation">A function accepting the current GisLocalPrefs that will mutate the prefs to persist</param>
    private void MutateLocalPrefs(Action<GisLocalPrefs> mutation) {
        // Read-modify-write of the prefs keyed by the current ProjectGisData. Each caller checks
        // that ProjectGisData is non-null before calling.
        var prefs = GisPrefs.GetFor(ProjectGisData);

        mutation(prefs);

        GisPrefs.SetFor(ProjectGisData, prefs);
    }

    public void EnableOsmBuildings(bool enabled) {

        if (ProjectGisData == null)
            return;

        // Local settings follow the same order: update the in-memory value, persist it, then
        // notify. No event is sent, so they are not replicated.
        ProjectGisData.UseOsmBuildings = enabled;

        MutateLocalPrefs(prefs => prefs.UseOsmBuildings = enabled);

        OnOsmBuildingsChanged(ProjectGisData);
    }

    public void EnableGoogle3dTiles(bool enabled) {

        if (ProjectGisData == null)
            return;

        ProjectGisData.UseGoogle3dTiles = enabled;

        MutateLocalPrefs(prefs => prefs.UseGoogle3dTiles = enabled);

        OnGoogle3dTilesChanged(ProjectGisData);
    }

    public void SetElevation(bool elevation) {

        if (ProjectGisData == null)
            return;

        ProjectGisData.TerrainElevation = elevation;

        MutateLocalPrefs(prefs => prefs.TerrainElevation = elevation);

        OnTerrainElevationChanged(ProjectGisData);
    }

    public void SetBaseMap(string basemap) {

        if (ProjectGisData == null)
            return;

        ProjectGisData.BaseMap = basemap;

        MutateLocalPrefs(prefs => prefs.BaseMap = basemap);

        OnBaseMapChanged(ProjectGisData);
    }

    public void SetGlobalImageryOpacity(float opacity) {
        if (ProjectGisData == null)
            return;

        ProjectGisData.GlobalImageryOpacity = opacity;

        MutateLocalPrefs(prefs => prefs.GlobalImageryOpacity = opacity);

        OnGlobalImageryOpacityChanged(ProjectGisData.GlobalImageryOpacity);
    }

    public void SetBaseMapOpacity(float opacity) {
        if (ProjectGisData == null)
            return;

        ProjectGisData.BaseMapOpacity = opacity;

        MutateLocalPrefs(prefs => prefs.BaseMapOpacity = opacity);

        OnBaseMapOpacityChanged(opacity);
    }

    public void SetQuality(int quality) {
        if (ProjectGisData == null)
            return;

        ProjectGisData.Quality = quality;

        MutateLocalPrefs(prefs => prefs.Quality = quality);

        OnQualityChanged(ProjectGisData);
    }

    public void SetLayerVisibility(GisLayer gisLayer, bool visible) {
        if (ProjectGisData == null)
            return;

        // The layer object is always updated. The preference is saved only when the layer has a
        // GUID, and a layer with an empty Source has an empty GUID. Such a layer's visibility is
        // therefore not reapplied when GisLayers rebuilds the list.
        gisLayer.Visible = visible;

        var guid = gisLayer.GUID;

        if (!string.IsNullOrEmpty(guid)) {
            MutateLocalPrefs(prefs => prefs.LayerVisibility[guid] = visible);
        }

        OnLayerVisibleChanged(gisLayer);
    }

    public void SetLayerOpacity(GisLayer gisLayer, float opacity) {
        if (ProjectGisData == null)
            return;

        gisLayer.Opacity = opacity;

        var guid = gisLayer.GUID;

        if (!string.IsNullOrEmpty(guid)) {
            MutateLocalPrefs(prefs => prefs.LayerOpacity[guid] = opacity);
        }

        OnLayerOpacityChanged(gisLayer);
    }

    /// <summary>
    /// ProjectGisData.TerrainNormals is not changed here. It changes only when the GisNormals
    /// callback handles the sent event.
    /// </summary>
    public void SetUseNormals(bool useNormals) {

        if (ProjectGisData == null)
            return;

        var eventData = new GisNormalsData { UseNormals = useNormals };
        EventSourcingApi.SendEvent(ProjectGisData.GUID, eventData);
    }

    public void AddLayer(GisLayer gisLayer) {

        if (ProjectGisData == null)
            return;

        // The whole layer list is sent, as a copy with the new layer appended.
        // ProjectGisData.Layers is untouched until GisLayers receives the event.
        var eventData = new GisLayersData {
            Layers = new List<GisLayer>(ProjectGisData.Layers) {
                gisLayer
            }
        };
        EventSourcingApi.SendEvent(ProjectGisData.GUID, eventData);
    }

    /// <summary>
    /// Resends the current list unchanged, for example after layer objects were edited in place.
    /// </summary>
    public void ChangeLayers() {
        if (ProjectGisData == null)
            return;

        var eventData = new GisLayersData {
            Layers = new List<GisLayer>(ProjectGisData.Layers),
        };

        EventSourcingApi.SendEvent(ProjectGisData.GUID, eventData);
    }

    public void RemoveLayer(GisLayer gisLayer) {

        if (ProjectGisData == null)
            return;

        var eventData = new GisLayersData {
            Layers = new List<GisLayer>(ProjectGisData.Layers),
        };

        // GisLayer does not override Equals, so removal matches by reference. A layer that is not
        // in the list leaves the sent list unchanged.
        eventData.Layers.Remove(gisLayer);

        EventSourcingApi.SendEvent(ProjectGisData.GUID, eventData);
    }

    private void GisCreated(IEvent<GisCreateData> iEvent) {

        var gisCreateData = iEvent.Data;

        // Replaces any existing ProjectGisData with a fresh object holding only the GUID, so
        // previous layers are discarded. The local settings are then filled in from prefs.
        ProjectGisData = new ProjectGisData {
            GUID = gisCreateData.GUID
        };

        // set the other stuff that comes from device preferences
        var localPrefs = GisPrefs.GetFor(ProjectGisData);

        ProjectGisData.UseOsmBuildings = localPrefs.UseOsmBuildings;
        ProjectGisData.UseGoogle3dTiles = localPrefs.UseGoogle3dTiles;
        ProjectGisData.TerrainElevation = localPrefs.TerrainElevation;
        // ProjectGisData must be assigned before this call, because GetBaseMap reads the prefs
        // keyed by it.
        ProjectGisData.BaseMap = GetBaseMap();
        ProjectGisData.GlobalImageryOpacity = localPrefs.GlobalImageryOpacity;
        ProjectGisData.BaseMapOpacity = localPrefs.BaseMapOpacity;
        ProjectGisData.Quality = localPrefs.Quality;

        OnDataCreated.Invoke(ProjectGisData);
    }

    private void GisNormals(IEvent<GisNormalsData> iEvent) {

        if (ProjectGisData == null)
            return;

        var gisNormalsData = iEvent.Data;

        ProjectGisData.TerrainNormals = gisNormalsData.UseNormals;

        OnTerrainNormalsChanged(ProjectGisData);
    }

    private void GisLayers(IEvent<GisLayersData> iEvent) {

        if (ProjectGisData == null)
            return;

        var gisLayersData = iEvent.Data;
        // Layers arrive from the event with default Visible and Opacity. The saved per-device
        // values are reapplied here by GUID.
        var layers = gisLayersData.Layers;

        // set the visibilities and opacities that come from device preferences
        foreach (var gisLayer in layers) {

            // Get the GUID, and only apply the local preferences if the GUID isn't empty. Some layers don't have a valid GUID.
            var guid = gisLayer.GUID;
            if (!string.IsNullOrEmpty(guid)) {
                var localPrefs = GisPrefs.GetFor(ProjectGisData);

                if (localPrefs.LayerVisibility.TryGetValue(guid, out var visible))
                    gisLayer.Visible = visible;
                
                if (localPrefs.LayerOpacity.TryGetValue(guid, out var opacity))
                    gisLayer.Opacity = NormalizeClampPercentage(opacity);
            }
        }

        // The event's list instance becomes the live list. Later AddLayer and RemoveLayer calls
        // copy from it.
        ProjectGisData.Layers = layers;

        OnLayersChanged.Invoke(ProjectGisData);
    }

    /// <summary>
    /// Order of precedence: with no project data it returns "Imagery" and ignores the local pref.
    /// Otherwise it uses the local pref, then the project default, then "Imagery".
    /// </summary>
    private string GetBaseMap() {
        var projectData = ProjectDataProvider.Value;

        if (projectData == null)
            return "Imagery";

        var baseMap = GisPrefs.GetFor(ProjectGisData).BaseMap;
        var projectDefaultBaseMap = projectData.defaultBaseMap;

        if (string.IsNullOrEmpty(baseMap)) {
            if (!string.IsNullOrEmpty(projectDefaultBaseMap))
                return projectDefaultBaseMap;

            return "Imagery";
        }

        return baseMap;
    }

    /// <summary>
    /// Normalizes the passed in number as an opacity percent into a 0-1 value
    /// </summary>
    /// <param name="value"></param>
    /// <returns><value>value / 100</value> if value is greater than 1, otherwise value, clamped to the range 0-1</returns>
    public static float NormalizeClampPercentage(float value) {

        // Exactly 1 is treated as a fraction and stays 1, but anything above it counts as a
        // percent, so 1.5 becomes 0.015.
        if (value > 1f)
            value /= 100f;

        return Clamp01(value);
    }

    /// <param name="value">Value to clamp</param>
    /// <returns>0 if value is less than 0, 1 if value is greater than 1, otherwise value.</returns>
    public static float Clamp01(float value) {

        // NaN fails both comparisons and is returned unchanged.
        if (value < 0f)
            return 0f;

        if (value > 1f)
            return 1f;

        return value;
    }
}
