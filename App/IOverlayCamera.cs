/// <summary>
/// The camera that draws the scene overlay.
/// </summary>
public interface IOverlayCamera : IBaseCamera
{
}
