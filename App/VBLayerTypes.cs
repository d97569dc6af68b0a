/// <summary>
/// The kind of a GIS layer. Guess means it is worked out from the layer's source.
/// </summary>
public enum VBLayerTypes
{
    Guess,
    ArcGISImageLayer,
    ArcGISIntegratedMeshLayer,
    ArcGISPointCloudLayer,
    ArcGISVectorTileLayer,
    ArcGisImagery,
    ArcGisElevation,
    ElevationLayer,
    Tile3d
}
