/// <summary>
/// Two sources of project data: one reads the controller's ProjectData on every access, and the
/// other returns the value fixed at construction.
/// </summary>
public class ProjectControllerData : IProjectDataProvider
{
    public readonly IProjectController ProjectController;

    public ProjectData Value => ProjectController.ProjectData;

    public ProjectControllerData(IProjectController projectController)
    {
        ProjectController = projectController;
    }
}


public class ConstantProjectData : IProjectDataProvider
{
    public ProjectData Value { get; }

    public ConstantProjectData(ProjectData projectData)
    {
        Value = projectData;
    }
}
