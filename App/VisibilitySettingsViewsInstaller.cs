/// <summary>
/// Binds this object's IVisibilitySettingsView component and a new VisibilitySettingsController.
/// </summary>
public class VisibilitySettingsViewsInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();
		BindFromComponent<IVisibilitySettingsView>();
		BindNewInstance<VisibilitySettingsController>();
	}
}
