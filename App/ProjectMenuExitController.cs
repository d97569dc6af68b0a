/// <summary>
/// Turns project-menu exit actions into calls: going back asks the project controller to return to
/// the login scene, and exit quits the application.
/// </summary>
public class ProjectMenuExitController : IProjectMenuExitController
{
    private readonly IProjectController ProjectController;
    public ProjectMenuExitController(IProjectController projectController)
    {
        ProjectController = projectController;
    }

    public void BackToLoginMenu()
    {
        ProjectController.ReturnToProjectLogin();
    }

    public void Exit()
    {
        UnityEngine.Application.Quit();
    }
}
