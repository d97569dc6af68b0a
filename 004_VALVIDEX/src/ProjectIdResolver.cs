/// <summary>
/// Reads the guid from the controller on each access, unlike ProjectStringGuid, which keeps the
/// guid it was given.
/// </summary>
public class ProjectControllerGuid : IProjectGuidProvider
{
	public readonly IProjectController ProjectController;
	public string Value => ProjectController.ProjectDataGuid;

	public ProjectControllerGuid(IProjectController projectController)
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
