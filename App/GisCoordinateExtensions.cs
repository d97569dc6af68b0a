/*
 * Converts between ArcGIS points and rotations and the app's Vb position and rotation types. A
 * lazily created WGS84 spatial reference is used for every point these methods build or project.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;

public static class GisCoordinateExtensions
{
    private static ArcGISSpatialReference _wgs84;

    public static ArcGISSpatialReference WGS84
    {
        get
        {
            // Created on first use and reused afterwards.
            _wgs84 ??= ArcGISSpatialReference.WGS84();

            return _wgs84;
        }
    }

    public static VbTransform ToVbTransform(this ArcGISLocationComponent location)
    {
        return new VbTransform(ToVbPosition(location.Position), ToVbRotation(location.Rotation));
    }

    public static ArcGISPoint ToArcGISPoint(this VbPosition value)
    {
        // ArcGIS points take longitude as X and latitude as Y, the reverse of the usual order.
        return new ArcGISPoint(value.Longitude, value.Latitude, value.Altitude, WGS84);
    }

    public static VbPosition ToVbPosition(this ArcGISPoint value)
    {
        // Reprojecting first means a point in any spatial reference comes back as WGS84 longitude,
        // latitude and altitude.
        var position = GeoUtils.ProjectToSpatialReference(value, WGS84);
        return new VbPosition(position.X, position.Y, position.Z);
    }

    public static ArcGISRotation ToArcGISRotation(this VbRotation value)
    {
        return new ArcGISRotation(value.Heading, value.Pitch, value.Roll);
    }

    public static VbRotation ToVbRotation(this ArcGISRotation value)
    {
        return new VbRotation(value.Heading, value.Pitch, value.Roll);
    }

    public static string ToDisplayString(this ArcGISPoint arcGISPoint)
    {
        // A point without a spatial reference shows a placeholder instead of its WKT.
        return $"({arcGISPoint.X}, {arcGISPoint.Y}, {arcGISPoint.Z}, {arcGISPoint.SpatialReference?.WKText ?? "Unknown SpatialReference"})";
    }
}
