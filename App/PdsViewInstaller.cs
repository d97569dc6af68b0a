
/// <summary>
/// Binds this object's view component and a new PdsViewController that fills it.
/// </summary>
public class PdsViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();

		BindFromComponent<IDynamicInfoView>();
		BindNewInstance<PdsViewController>();
	}
}
