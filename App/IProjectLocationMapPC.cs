/*
 * Adds base map switching, from a url and layer data, to the location map.
 */
using UnityEngine;

public interface IProjectLocationMapPC : IProjectLocationMap
{
    void SetBaseMap(string url, BaseLayerData layerData);
}
