/// <summary>
/// Binds its Toggle to the scene-filter scene view mode.
/// </summary>
public class SceneViewStateToggleSceneFilter : SceneViewStateToggle
{
	protected override EventfulValue<bool> Mode => SceneViewState.SceneFilterModeActive;
}
