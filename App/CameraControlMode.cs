/// <summary>
/// Camera control modes, ranging from GIS and orbit to first-person, RTS and XR.
/// </summary>
public enum CameraControlMode
{
	Gis,
	Orbit,
	None,
	Pan,
	Normal,
	FirstPerson,
	RTS,
	XRMode
}
