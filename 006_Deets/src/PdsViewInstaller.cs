using VB.Features;
using VB.UI;

public class PdsViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();

		BindFromComponent<IDynamicInfoView>();
		BindNewInstance<PdsViewController>();
	}
}
