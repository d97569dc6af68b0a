/// <summary>
/// Binds the project resources menu controller to the ProjectResources feature.
/// </summary>
public class ProjectResourcesMenuInstaller : SelectableMenuInstaller<ProjectResourcesMenuController>
{
    protected override Feature Feature => Features.ProjectResources;
}
