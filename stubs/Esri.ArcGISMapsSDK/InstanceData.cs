// Stand-in for the Esri ArcGIS Maps SDK: the map component's settings (layers, elevation sources,
// extent) as plain data, and the kinds they name.
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Authentication;
using Esri.GameEngine.Elevation.Base;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;

namespace Esri.ArcGISMapsSDK.Components
{
    public enum BasemapTypes
    {
        Basemap,
        ImageLayer,
        VectorTileLayer
    }

    public enum LayerTypes
    {
        ArcGISImageLayer,
        ArcGISIntegratedMeshLayer,
        ArcGISPointCloudLayer,
        ArcGISVectorTileLayer,
        ArcGISSceneServiceLayer,
        ArcGISVectorTileServiceLayer,
        ArcGISGenericLayer
    }

    /// <summary>
    /// This stub defines only Circle, while the ArcGIS Maps SDK's map extent can also be a square
    /// or a rectangle.
    /// </summary>
    public enum MapExtentShapes
    {
        Circle
    }

    public enum ArcGISSurfacePlacementMode
    {
        AbsoluteHeight,
        DrapeRecalculateGeographic
    }

    public class ArcGISLayerInstanceData
    {
        public string Name;
        public string Source;
        public LayerTypes Type;
        public float Opacity = 1;
        public bool IsVisible = true;
        public ArcGISAuthenticationType AuthenticationType;
    }

    public class ArcGISElevationSourceInstanceData
    {
        public string Name;
        public string Source;
        public ArcGISElevationSourceType Type;
        public bool IsEnabled;
        public ArcGISAuthenticationType AuthenticationType;
    }

    public class ArcGISMapElevationInstanceData
    {
        public List<ArcGISElevationSourceInstanceData> ElevationSources = new List<ArcGISElevationSourceInstanceData>();
    }

    public class ArcGISPointInstanceData
    {
        public double X;
        public double Y;
        public double Z;
        public int SpatialReference;
    }

    public class ArcGISExtentInstanceData
    {
        public MapExtentShapes ExtentShape;
        public ArcGISPointInstanceData GeographicCenter;
        public double2 ShapeDimensions;
    }

    public static class ArcGISPointExtensions
    {
        public static ArcGISPointInstanceData ToInstanceData(this ArcGISPoint point) => new ArcGISPointInstanceData
        {
            X = point.X,
            Y = point.Y,
            Z = point.Z,
            SpatialReference = point.SpatialReference?.WKID ?? ArcGISSpatialReference.WGS84WKID
        };
    }
}

namespace Esri.GameEngine.Elevation.Base
{
    public enum ArcGISElevationSourceType
    {
        WorldElevation3D
    }
}

namespace Esri.ArcGISMapsSDK.Authentication
{
    public enum ArcGISAuthenticationType
    {
        None,
        APIKey,
        OAuth2UsingPKCE
    }
}
