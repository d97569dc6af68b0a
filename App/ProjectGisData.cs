using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// GIS Data that is persisted via event sourcing (server data - replicated)
/// </summary>
public class ProjectGisData {

    // just this data
    private const string _fileName = "project-gis-data";

    /// <summary>
    /// The unique ID of the GIS data.
    /// </summary>
    public string GUID = Guid.NewGuid().ToString();

    /// <summary>
    /// Whether to use terrain elevation or not
    /// </summary>
    [JsonIgnore]
    public bool TerrainElevation = true;

    /// <summary>
    /// Whether to use terrain normals (smooth vs faceted)
    /// </summary>
    public bool TerrainNormals = true;

    /// <summary>
    /// The [JsonIgnore] fields are per-device settings filled from GisLocalPrefs. Only GUID,
    /// TerrainNormals and Layers are serialized.
    /// </summary>
    [JsonIgnore]
    public string BaseMap;

    [JsonIgnore]
    public float BaseMapOpacity = 1f;

    /// <summary>
    /// The global opacity for all gis layers
    /// </summary>
    [JsonIgnore]
    public float GlobalImageryOpacity = 1f;

    [JsonIgnore]
    public bool UseOsmBuildings;

    [JsonIgnore]
    public bool UseGoogle3dTiles;

    [JsonIgnore]
    public int Quality = 2;

    /// <summary>
    /// Replaced as a whole by each GisLayersData event rather than edited in place.
    /// </summary>
    public List<GisLayer> Layers = new List<GisLayer>();

    public string GetFileName() {
        return _fileName;
    }
}
