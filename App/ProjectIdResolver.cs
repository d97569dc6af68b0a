/// <summary>
/// Reads the guid from the controller on each access, unlike ProjectStringGuid, which keeps the
/// guid it was given.
/// </summary>
public class ProjectControllerGuid : IProjectGuidProvider
{
	// Lazy: the project controller's own services (the event-sourcing API) need this provider first.
	public readonly Zenject.LazyInject<IProjectController> ProjectController;
	public string Value => ProjectController.Value.ProjectDataGuid;

	public ProjectControllerGuid(Zenject.LazyInject<IProjectController> projectController)
	{
		ProjectController = projectController;
	}
}

public class ProjectStringGuid : IProjectGuidProvider
{
	public string Value { get; private set; }
	public ProjectStringGuid(string guid)
	{
		Value = guid;
	}
}
