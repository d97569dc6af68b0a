/// <summary>
/// Binds its Toggle to the All scene view mode.
/// </summary>
public class SceneViewStateToggleAll : SceneViewStateToggle
{
	protected override EventfulValue<bool> Mode => SceneViewState.AllModeActive;
}
