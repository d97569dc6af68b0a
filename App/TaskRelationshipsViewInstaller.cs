
/// <summary>
/// Binds this object's view component and a new TaskRelationshipsViewController that fills it.
/// </summary>
public class TaskRelationshipsViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();

		BindFromComponent<IDynamicInfoView>();
		BindNewInstance<TaskRelationshipsViewController>();
	}
}
