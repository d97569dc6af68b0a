/*
 * Two coordinate spaces, which Json.NET serializes as their names, not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(StringEnumConverter))]
public enum CoordinateSpaces
{
    Coordinates = 0,
    Grid = 1,
}
