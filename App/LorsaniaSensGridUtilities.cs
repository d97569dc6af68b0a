/*
 * Converts text values to Unity types: a time-zone name to TimeZoneInfo with a local fallback, and
 * a hex or rgba colour string to a Color with white as the fallback.
 */
using System;
using UnityEngine;

public static class LorsaniaSensGridUtilities
{
    public static TimeZoneInfo GetTimeZoneInfo(string timeZoneName)
    {
        try
        {
            // TZConvert accepts both IANA and Windows zone ids. Exceptions other than
            // TimeZoneNotFoundException still propagate to the caller.
            return TimeZoneConverter.TZConvert.GetTimeZoneInfo(timeZoneName);
        }
        catch (TimeZoneNotFoundException)
        {
            Log.Message($"Timezone '{timeZoneName}' not found, defaulting to Local.");
            return TimeZoneInfo.Local;
        }
    }

    public static Color GetSensGridColourFromString(string sensgridColorString)
    {
        sensgridColorString = sensgridColorString.Trim();

        if (sensgridColorString.StartsWith("#"))
        {
            if (ColorUtility.TryParseHtmlString(sensgridColorString, out Color color))
                return color;
        }
        else if (sensgridColorString.StartsWith("rgb"))
        {
            //return color in the form rgba(255,255,255,255)
            string[] rgb = sensgridColorString[5..^1].Split(',');
            // The slice drops the first five characters and the last, so "rgba(10, 20, 30, 255)"
            // yields four parts. byte.TryParse allows the spaces and rejects values over 255, and
            // any rejection falls through to white.
            if (rgb.Length == 4 && byte.TryParse(rgb[0], out byte r) && byte.TryParse(rgb[1], out byte g) && byte.TryParse(rgb[2], out byte b) && byte.TryParse(rgb[3], out byte a))
            {
                return new Color32(r, g, b, a);
            }
        }

        return Color.white;
    }
}
