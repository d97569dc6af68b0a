/// <summary>
/// Easting, northing, elevation and angle of a geolocation; Zero is the default value, with every
/// field 0.
/// </summary>
public struct GeoLocatorData
{
	public double _easting;

	public double _northing;

	public double _elevation;

	public double _angle;

	public static GeoLocatorData Zero;
}
