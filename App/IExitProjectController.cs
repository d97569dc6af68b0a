/// <summary>
/// Returns to the main menu, exits, or reloads the current project.
/// </summary>
public interface IExitProjectController {
   void BackToMainMenu();
   void Exit();
   void ReloadProject();
}
