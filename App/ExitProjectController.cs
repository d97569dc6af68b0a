/*
 * Carries out the three exit choices. Returning to the project menu and reloading the current
 * scene both switch the view state to local first. The third choice quits the application.
 */
using UnityEngine;

public class ExitProjectController : IExitProjectController
{
    private readonly IProjectControllerPC ProjectController;
    private readonly IViewStateController ViewStateController;

    public ExitProjectController(IProjectControllerPC projectController, IViewStateController viewStateController)
    {
        this.ProjectController = projectController;
        this.ViewStateController = viewStateController;
    }

    public void BackToMainMenu()
    {
        this.ViewStateController.SetLocalViewState();
        this.ProjectController.ReturnToProjectMenu();
    }
    public void ReloadProject()
    {
        this.ViewStateController.SetLocalViewState();
        this.ProjectController.ReloadCurrentScene();
    }
    public void Exit()
    {
        // Unity ignores this call when running in the editor.
        Application.Quit();
    }
}
