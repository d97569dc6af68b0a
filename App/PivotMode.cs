/// <summary>
/// How a placed model's pivot (origin) is chosen.
/// </summary>
public enum PivotMode
{
	Default,
	None,
	World,
	Custom,
	Project,
	Bim360,
	Bounds,
	Pivot_180,
	UseCameraCenter,
	UseLatLongAltitudeVector3
}
