// Stand-in for the Esri ArcGIS Maps SDK: the geodesy behind the stand-in's conversions.
// Universe space (the HPFramework's double-precision space) is, for a global map, Earth-centred
// Earth-fixed (WGS84 ellipsoid) with Y and Z swapped into Unity's left-handed axes (X = ECEF X,
// Y = ECEF Z, Z = ECEF Y); for a local map it is Web Mercator: X easting, Y altitude, Z northing.
// The local frame at a point is east (X), up (Y), north (Z).
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Unity.Mathematics;

namespace Esri.ArcGISMapsSDK.Utils.GeoCoord
{
    internal static class Geodesy
    {
        public const double A = 6378137.0;
        public const double F = 1.0 / 298.257223563;
        public const double E2 = F * (2 - F);
        const double Deg = System.Math.PI / 180.0;

        public static double3 GeodeticToEcef(double lon, double lat, double h)
        {
            double phi = lat * Deg, lambda = lon * Deg;
            var sinPhi = System.Math.Sin(phi);
            var n = A / System.Math.Sqrt(1 - E2 * sinPhi * sinPhi);
            return new double3((n + h) * System.Math.Cos(phi) * System.Math.Cos(lambda),
                (n + h) * System.Math.Cos(phi) * System.Math.Sin(lambda),
                (n * (1 - E2) + h) * sinPhi);
        }

        public static (double lon, double lat, double h) EcefToGeodetic(double3 p)
        {
            var lambda = System.Math.Atan2(p.y, p.x);
            var r = System.Math.Sqrt(p.x * p.x + p.y * p.y);
            var phi = System.Math.Atan2(p.z, r * (1 - E2));
            double h = 0;
            for (var i = 0; i < 10; i++)
            {
                var sinPhi = System.Math.Sin(phi);
                var n = A / System.Math.Sqrt(1 - E2 * sinPhi * sinPhi);
                h = r * System.Math.Cos(phi) + p.z * sinPhi - A * System.Math.Sqrt(1 - E2 * sinPhi * sinPhi);
                phi = System.Math.Atan2(p.z, r * (1 - E2 * n / (n + h)));
            }
            return (lambda / Deg, phi / Deg, h);
        }

        public static (double x, double y) ToWebMercator(double lon, double lat)
        {
            return (A * lon * Deg, A * System.Math.Log(System.Math.Tan(System.Math.PI / 4 + lat * Deg / 2)));
        }

        public static (double lon, double lat) FromWebMercator(double x, double y)
        {
            return (x / A / Deg, (2 * System.Math.Atan(System.Math.Exp(y / A)) - System.Math.PI / 2) / Deg);
        }

        /// <summary>The point as WGS84 longitude, latitude and altitude.</summary>
        public static (double lon, double lat, double h) ToWgs84(ArcGISPoint point)
        {
            if (point.SpatialReference != null && point.SpatialReference.WKID == ArcGISSpatialReference.WebMercatorWKID)
            {
                var (lon, lat) = FromWebMercator(point.X, point.Y);
                return (lon, lat, point.Z);
            }
            if (point.SpatialReference == null || point.SpatialReference.WKID == ArcGISSpatialReference.WGS84WKID)
                return (point.X, point.Y, point.Z);
            throw new System.NotSupportedException($"Spatial reference {point.SpatialReference.WKID} is not supported");
        }

        public static double3 GeographicToUniverse(ArcGISPoint point, ArcGISMapType mapType)
        {
            var (lon, lat, h) = ToWgs84(point);
            if (mapType == ArcGISMapType.Local)
            {
                var (x, y) = ToWebMercator(lon, lat);
                return new double3(x, h, y);
            }
            var e = GeodeticToEcef(lon, lat, h);
            return new double3(e.x, e.z, e.y);
        }

        public static ArcGISPoint UniverseToGeographic(double3 u, ArcGISMapType mapType)
        {
            if (mapType == ArcGISMapType.Local)
            {
                var (lon, lat) = FromWebMercator(u.x, u.z);
                return new ArcGISPoint(lon, lat, u.y, ArcGISSpatialReference.WGS84());
            }
            var (lo, la, h) = EcefToGeodetic(new double3(u.x, u.z, u.y));
            return new ArcGISPoint(lo, la, h, ArcGISSpatialReference.WGS84());
        }

        /// <summary>The rotation taking the local frame (east, up, north) at a universe position to universe axes.</summary>
        public static Quaterniond EnuRotation(double3 universePosition, ArcGISMapType mapType)
        {
            if (mapType == ArcGISMapType.Local)
                return Quaterniond.Identity;
            var (lon, lat, _) = EcefToGeodetic(new double3(universePosition.x, universePosition.z, universePosition.y));
            double sl = System.Math.Sin(lon * Deg), cl = System.Math.Cos(lon * Deg), sp = System.Math.Sin(lat * Deg), cp = System.Math.Cos(lat * Deg);
            // ECEF east, up and north, each with Y and Z swapped into universe axes.
            var east = new double3(-sl, 0, cl);
            var up = new double3(cp * cl, sp, cp * sl);
            var north = new double3(-sp * cl, cp, -sp * sl);
            return Quaterniond.FromColumns(east, up, north);
        }

        /// <summary>Heading, pitch and roll as a rotation of the local frame: yaw about up, then tilt, then roll about forward.</summary>
        public static Quaterniond LocalRotation(ArcGISRotation r)
        {
            return Quaterniond.AngleAxis(r.Heading, new double3(0, 1, 0))
                   * Quaterniond.AngleAxis(90 - r.Pitch, new double3(1, 0, 0))
                   * Quaterniond.AngleAxis(-r.Roll, new double3(0, 0, 1));
        }

        public static ArcGISRotation FromLocalRotation(Quaterniond q)
        {
            var f = q * new double3(0, 0, 1);
            var tilt = System.Math.Atan2(-f.y, System.Math.Sqrt(f.x * f.x + f.z * f.z)) / Deg;
            double heading, roll;
            if (System.Math.Sqrt(f.x * f.x + f.z * f.z) < 1e-5)
            {
                // Looking straight up or down: the heading is read from the up axis, with no roll.
                var u = q * new double3(0, 1, 0);
                heading = tilt > 0 ? System.Math.Atan2(u.x, u.z) / Deg : System.Math.Atan2(-u.x, -u.z) / Deg;
                roll = 0;
            }
            else
            {
                heading = System.Math.Atan2(f.x, f.z) / Deg;
                var yawTilt = Quaterniond.AngleAxis(heading, new double3(0, 1, 0)) * Quaterniond.AngleAxis(tilt, new double3(1, 0, 0));
                var rz = yawTilt.Inverse() * q;
                roll = -2 * System.Math.Atan2(rz.z, rz.w) / Deg;
                if (roll > 180) roll -= 360;
                if (roll < -180) roll += 360;
            }
            if (heading < 0) heading += 360;
            return new ArcGISRotation(heading, 90 - tilt, roll);
        }
    }
}
