/*
 * Holds fixed layer data for a scene service of 3D buildings at a set URL, built once in the
 * constructor, fully opaque and visible.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public class OsmBuildingsLayer
{
    public ArcGISLayerInstanceData Layer { get; private set; }

    public OsmBuildingsLayer()
    {
        Layer = new ArcGISLayerInstanceData
        {
            Type = LayerTypes.ArcGISSceneServiceLayer,
            Name = "OsmBuildings",
            Source = "https://basemaps3d.arcgis.com/arcgis/rest/services/OpenStreetMap3D_Buildings_v1/SceneServer",
            Opacity = 1,
            IsVisible = true,
        };
    }
}
