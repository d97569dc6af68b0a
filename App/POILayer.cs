/*
 * Holds fixed layer data for a vector tile service named POILayer, built in the constructor from a
 * set style URL, fully opaque and visible.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public class POILayer
{
    public ArcGISLayerInstanceData PoiLayer { get; private set; }

    public POILayer()
    {
        PoiLayer = new ArcGISLayerInstanceData
        {
            Type = LayerTypes.ArcGISVectorTileServiceLayer,
            Name = "POILayer",
            Source = "https://www.arcgis.com/sharing/rest/content/items/f240fe360b434afc87dd989bf0c0b825/resources/styles/root.json?f=pjson",
            Opacity = 1,
            IsVisible = true,
        };
    }
}
