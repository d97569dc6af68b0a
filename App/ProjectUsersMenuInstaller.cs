/*
 * Installs the project users menu controller under the ProjectUsers feature.
 */
using Zenject;

public class ProjectUsersMenuInstaller : SelectableMenuInstaller<ProjectUsersMenuController>
{
    protected override Feature Feature => Features.ProjectUsers;
}
