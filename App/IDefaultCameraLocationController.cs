/// <summary>
/// Sets a default camera location and returns the camera to it.
/// </summary>
public interface IDefaultCameraLocationController {
	public void GoToDefaultLocation();
	public void SetDefaultLocation();
}
