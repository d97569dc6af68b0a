/*
 * Computes the sun's altitude and azimuth in degrees for a time and a latitude/longitude using
 * closed-form approximations. It derives a day count from the calendar date, sidereal time from
 * that count and the hour, and the sun's right ascension and declination from angle series in the
 * day count. It then combines the hour angle with the latitude to get the horizon coordinates.
 */
using System;

public static class SunPosition
{
    private const double Deg2Rad = Math.PI / 180.0;
    private const double Rad2Deg = 180.0 / Math.PI;

    public struct Position
    {
        public double Altitude { get; set; }
        public double Azimuth { get; set; }
    }

    public static Position CalculateSunPosition(DateTime dateTime, double latitude, double longitude)
    {
        // Local or unspecified times are converted to UTC. Values whose Kind is already Utc pass
        // through unchanged.
        dateTime = dateTime.ToUniversalTime();

        // N is built only from the year, month and day; the time of day is added into D further
        // down.
        var N = (367 * dateTime.Year) - (int)(1.75 * (dateTime.Year + (int)((dateTime.Month + 9.0) / 12.0))) + (int)(275.0 * dateTime.Month / 9.0) + dateTime.Day - 730531.5;
        var D = N / 36525.0;
        var GMST = 6.6974 + 2400.0513 * D;
        var UT = 1.00273790925583082 * dateTime.TimeOfDay.TotalHours;
        var LMST = (GMST + UT) * 15.0 + longitude;

        // D is recomputed with the fraction of the day, for use by the solar angle terms.
        D = (N + dateTime.TimeOfDay.TotalHours / 24.0) / 36525.0;

        var meanAnomaly = SunPosition.CorrectAngle(SunPosition.Deg2Rad * (280.466 + 36000.77 * D));
        var eccentricityAngle = SunPosition.CorrectAngle(SunPosition.Deg2Rad * (357.529 + 35999.05 * D));
        var perturbationAngle = SunPosition.Deg2Rad * ((1.915 - 0.005 * D) * Math.Sin(eccentricityAngle) + 0.02 * Math.Sin(2 * eccentricityAngle));
        var trueAnomaly = SunPosition.CorrectAngle(meanAnomaly + perturbationAngle);

        var eclipticalAngle = (23.439 - 0.013 * D) * SunPosition.Deg2Rad;
        var rightAscension = Math.Atan2(Math.Cos(eclipticalAngle) * Math.Sin(trueAnomaly), Math.Cos(trueAnomaly));
        var declination = Math.Asin(Math.Sin(rightAscension) * Math.Sin(eclipticalAngle));

        // CorrectAngle puts the sidereal angle in [0, 2π], and the right ascension lies in (-π,
        // π]. Subtracting 2π whenever the result is above π brings the hour angle into (-π, π].
        var hourAngle = SunPosition.CorrectAngle(LMST * SunPosition.Deg2Rad) - rightAscension;
        if (hourAngle > Math.PI)
        {
            hourAngle -= 2.0 * Math.PI;
        }

        var altitude = Math.Asin(Math.Sin(latitude * SunPosition.Deg2Rad) * Math.Sin(declination) + Math.Cos(latitude * SunPosition.Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));

        var y = -Math.Sin(hourAngle);
        var x = Math.Tan(declination) * Math.Cos(latitude * SunPosition.Deg2Rad) - Math.Sin(latitude * SunPosition.Deg2Rad) * Math.Cos(hourAngle);
        // Atan only returns (-π/2, π/2). If x is negative, π is added; otherwise, if y is
        // negative, 2π is added. This brings the azimuth into [0, 2π) before conversion to
        // degrees.
        var azimuth = Math.Atan(y / x);

        if (x < 0.0)
        {
            azimuth += Math.PI;
        }
        else if (y < 0.0)
        {
            azimuth += 2 * Math.PI;
        }

        return new Position() { Altitude = altitude * SunPosition.Rad2Deg, Azimuth = azimuth * SunPosition.Rad2Deg };
    }

    private static double CorrectAngle(double angleInRadians)
    {
        if (angleInRadians < 0)
        {
            // Negative angles are wrapped from the top. For example, -π/2 becomes 2π - π/2 = 3π/2.
            return (2 * Math.PI) - Math.Abs(angleInRadians) % (2 * Math.PI);
        }
        else if (angleInRadians > 2 * Math.PI)
        {
            return angleInRadians % (2 * Math.PI);
        }
        return angleInRadians;
    }
}
