public class CameraMode : ICameraMode
{
    /// <summary>
    /// The control mode is saved locally and survives restarts, while orthographic is not saved.
    /// </summary>
    public IEventfulValue<CameraControlMode> ControlMode { get; } = LocalPrefs.Enum<CameraControlMode>.Get("Camera.ControlMode", CameraControlMode.Normal);

    public IEventfulValue<bool> IsOrthographic { get; } = new EventfulValue<bool>();

    public IEventfulValue<bool> IsModeViewVisible { get; } = new EventfulValue<bool>(true);
}
