/// <summary>
/// The canvas laid over the scene view (not the main canvas).
/// </summary>
public interface ISceneOverlayCanvas : IHasTransform
{
}
