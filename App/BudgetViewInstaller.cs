
/// <summary>
/// Binds the IDynamicInfoView component and creates a BudgetViewController to drive it.
/// </summary>
public class BudgetViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();
		
		BindFromComponent<IDynamicInfoView>();
		BindNewInstance<BudgetViewController>();
	}
}
