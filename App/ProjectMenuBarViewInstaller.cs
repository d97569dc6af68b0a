/*
 * Adds the project menu bar view and an UpdateProjectViewController to the injection bindings
 * after the base bindings.
 */
using Zenject;
public class ProjectMenuBarViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();

		BindFromComponent<IProjectMenuBarView>();

		BindNewInstance<UpdateProjectViewController>();
	}

}
