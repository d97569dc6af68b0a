/// <summary>
/// Answers whether editing may proceed: it returns true once the project objects report loaded, and
/// otherwise shows a popup and returns false.
/// </summary>
public interface IProgrammeLinksEditReadyController
{
    bool IsEditReady();
}

public class ProgrammeLinksEditReadyController : IProgrammeLinksEditReadyController
{
    public readonly IProjectObjectController ProjectObjectController;

    public ProgrammeLinksEditReadyController(IProjectObjectController projectObjectController)
    {
        ProjectObjectController = projectObjectController;
    }

    /// <summary>
    /// Each call that returns false opens another popup.
    /// </summary>
    public bool IsEditReady()
    {
        if (ProjectObjectController.AllProjectObjectsLoaded.Value)
            return true;

        var error = IPopupFactory<IUserInputView>.Create();
        error.Title = "Project Not Loaded";
        error.AddMultiLineTextField("The project is still loading.").Set("Please wait for the project to load before editing.");
        error.AddCancelButton("Ok");

        return false;
    }
}
