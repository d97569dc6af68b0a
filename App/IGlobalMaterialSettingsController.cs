using UnityEngine;

/// <summary>
/// Where a base map layer comes from and how it is rendered.
/// </summary>
public struct BaseLayerData
{
    public string Url; 
    public BaseMapLayerType BaseMapLayerType;
}

public enum BaseMapLayerType
{
    /// <summary>
    /// Refers to an online URL layer which is a raster with a grid placed on top.
    /// </summary>
    ArcGISBaseMapLayer,
    /// <summary>
    /// Refers to a locally stored image which is distorted to fit a grid underneath.
    /// </summary>
    ArcGISImageLayer,
    /// <summary>
    /// Refers to a vector tile layer that has been uploaded to ArcGIS and renders as a mesh rather than a texture.
    /// </summary>
    ArcGISVectorTileLayer
}

/// <summary>
/// Modifies current material settings globally.
/// </summary>
/// <remarks>
/// Stores changes to effect when materials are gotten.
/// Simplest way to implement this is to add a better setter
///     to materials and replace material references for applicable renderers during changes.
/// </remarks>
public interface IGlobalMaterialSettingsController
{
    /// <summary>
    /// Listeners are notified when the global settings change.
    /// </summary>
    EventfulValue<GlobalMaterialSettingsData> Settings { get; }

    void SetSettings(GlobalMaterialSettingsData data);
}
