using System.Collections.Generic;

/// <summary>
/// Local user preferences for the gis system per project
/// </summary>
public class GisLocalPrefs {
    /// <summary>
    /// Defaults match ProjectGisData. A null or empty BaseMap means GetBaseMap falls back to the
    /// project default or "Imagery".
    /// </summary>
    public bool UseOsmBuildings;
    public bool UseGoogle3dTiles;
    public string BaseMap;
    public bool TerrainElevation = true;
    public float BaseMapOpacity = 1f;
    public float GlobalImageryOpacity = 1f;
    public int Quality = 2;
    /// <summary>
    /// Both maps are keyed by GisLayer.GUID.
    /// </summary>
    public Dictionary<string, bool> LayerVisibility = new Dictionary<string, bool>();
    public Dictionary<string, float> LayerOpacity = new Dictionary<string, float>();
}
