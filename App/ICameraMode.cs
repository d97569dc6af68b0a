/// <summary>
/// Observable camera state: control mode, orthographic flag and mode view visibility.
/// </summary>
public interface ICameraMode {
	IEventfulValue<CameraControlMode> ControlMode { get; }
	IEventfulValue<bool> IsOrthographic { get; }
	IEventfulValue<bool> IsModeViewVisible { get; }
}
