/// <summary>
/// Binds its Toggle to the 4D scene view mode.
/// </summary>
public class SceneViewStateToggle4D : SceneViewStateToggle
{
	protected override EventfulValue<bool> Mode => SceneViewState.FourDeeModeActive;
}
