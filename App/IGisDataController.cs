/*
 * Setters change the settings and layers held in ProjectGisData. The events named after the same
 * settings carry either the whole ProjectGisData, a single GisLayer or a float opacity.
 * OnDataCreated stands apart from the change events and reports the data itself.
 */
using System;

/// <summary>
/// The current project's GIS settings and layers: shared ones travel as events, the rest stay on
/// this device.
/// </summary>
public interface IGisDataController
{
    ProjectGisData ProjectGisData { get; }

    event Action<ProjectGisData> OnDataCreated;
    event Action<ProjectGisData> OnTerrainNormalsChanged;
    event Action<ProjectGisData> OnLayersChanged;
    event Action<ProjectGisData> OnOsmBuildingsChanged;
    event Action<ProjectGisData> OnGoogle3dTilesChanged;
    event Action<ProjectGisData> OnTerrainElevationChanged;
    event Action<ProjectGisData> OnBaseMapChanged;
    /// <summary>
    /// The two opacity events carry only the new float, not the project data.
    /// </summary>
    event Action<float> OnGlobalImageryOpacityChanged;
    event Action<float> OnBaseMapOpacityChanged;
    event Action<ProjectGisData> OnQualityChanged;
    /// <summary>
    /// The per-layer events carry the GisLayer concerned rather than the whole ProjectGisData.
    /// </summary>
    event Action<GisLayer> OnLayerVisibleChanged;
    event Action<GisLayer> OnLayerOpacityChanged;

    void Initialize();
    void EnableOsmBuildings(bool enabled);
    void EnableGoogle3dTiles(bool enabled);
    void SetElevation(bool elevation);
    void SetBaseMap(string basemap);
    void SetGlobalImageryOpacity(float opacity);
    void SetBaseMapOpacity(float opacity);
    void SetQuality(int quality);
    void SetLayerVisibility(GisLayer gisLayer, bool visible);
    void SetLayerOpacity(GisLayer gisLayer, float opacity);
    void SetUseNormals(bool useNormals);
    void AddLayer(GisLayer gisLayer);
    /// <summary>
    /// ChangeLayers takes no argument, unlike AddLayer and RemoveLayer, which each name one
    /// GisLayer.
    /// </summary>
    void ChangeLayers();
    void RemoveLayer(GisLayer gisLayer);
}
