/// <summary>
/// A base camera extended with full screen and forced aspect ratio modes.
/// </summary>
public interface IMainCamera : IBaseCamera {
    bool FullScreen { get; set; }
    bool AspectRatioMode { get; set; }

    public void ForceAspectRatio(bool isOn);
}
