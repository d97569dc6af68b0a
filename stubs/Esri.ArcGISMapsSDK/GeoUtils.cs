// Stand-in for the Esri ArcGIS Maps SDK: geographic <-> cartesian (universe) conversions.
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Unity.Mathematics;

namespace Esri.ArcGISMapsSDK.Utils.GeoCoord
{
    public static class GeoUtils
    {
        /// <summary>The point in the given spatial reference (WGS84 or Web Mercator).</summary>
        public static ArcGISPoint ProjectToSpatialReference(ArcGISPoint point, ArcGISSpatialReference spatialReference)
        {
            var (lon, lat, h) = Geodesy.ToWgs84(point);
            if (spatialReference.WKID == ArcGISSpatialReference.WebMercatorWKID)
            {
                var (x, y) = Geodesy.ToWebMercator(lon, lat);
                return new ArcGISPoint(x, y, h, spatialReference);
            }
            if (spatialReference.WKID == ArcGISSpatialReference.WGS84WKID)
                return new ArcGISPoint(lon, lat, h, spatialReference);
            throw new System.NotSupportedException($"Spatial reference {spatialReference.WKID} is not supported");
        }

        /// <summary>The universe rotation of a heading/pitch/roll at a universe position.</summary>
        public static Quaterniond ToCartesianRotation(double3 cartesianPosition, ArcGISRotation rotation, ArcGISSpatialReference spatialReference, ArcGISMapType mapType)
        {
            return (Geodesy.EnuRotation(cartesianPosition, mapType) * Geodesy.LocalRotation(rotation)).Normalized();
        }

        /// <summary>The heading/pitch/roll of a universe rotation at a universe position.</summary>
        public static ArcGISRotation FromCartesianRotation(double3 cartesianPosition, Quaterniond cartesianRotation, ArcGISSpatialReference spatialReference, ArcGISMapType mapType)
        {
            return Geodesy.FromLocalRotation(Geodesy.EnuRotation(cartesianPosition, mapType).Inverse() * cartesianRotation.Normalized());
        }
    }
}
