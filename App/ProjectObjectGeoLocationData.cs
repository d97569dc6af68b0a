/// <summary>
/// Event data carrying a GeoLocation under the "geolocation" event path; the parameterless
/// constructor leaves it unset.
/// </summary>
public class ProjectObjectGeoLocationData : ProjectObjectEventData
{
	public GeoLocation GeoLocation;

	public override string EventPath => "geolocation";

	public ProjectObjectGeoLocationData()
	{
	}
	public ProjectObjectGeoLocationData(GeoLocation geoLocation)
	{
		GeoLocation = geoLocation;
	}
}
