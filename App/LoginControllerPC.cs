/*
 * Supplies the popups for the base login flow. When loading region auth or host configuration
 * fails, the user can exit, retry that load or get help. The sign-out button asks whether to exit
 * the application instead of signing out. All constructor dependencies pass straight to the base
 * controller.
 */
using GalvaBex;

public class LoginControllerPC : LoginController
{
    public LoginControllerPC(
        ILoginPrefs loginPrefs,
        IAuthTokens authTokens,
        IMainToken mainToken,
        IOfflineMode offlineMode,
        IAdminMode adminMode,
        ILoginView loginView,
        IProjectController projectController,
        ILicensing licensing,
        ICurrentProjectUserPermissions currentProjectUserPermissions,
        IConfigApi configApi,
        IRegions regions) :
        base(loginPrefs, authTokens, mainToken, offlineMode, adminMode, loginView, projectController, licensing, currentProjectUserPermissions, configApi, regions)
    {
    }

    protected override void OnLoadRegionAuthsFailed()
    {
        // A new popup is created on every call. Exit, Retry and Help each route to a base-class
        // handler, and Retry here repeats only the region auth load.
        IUserInputView userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Application Configuration Failed";
        userInputView.AddMultiLineTextField("Failed to retrieve authentication configuration. Please check your network connection and try again.");
        userInputView.AddButton("Exit", OnExitApplication);
        userInputView.AddButton("Retry", OnRetryAuths);
        userInputView.AddButton("Help", OnHelp);
    }

    protected override void OnLoadHostsFailed()
    {
        // Same layout as the auth failure popup, but Retry calls OnRetryHosts so only the host
        // configuration load is repeated.
        IUserInputView userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Application Configuration Failed";
        userInputView.AddMultiLineTextField("Failed to retrieve host configuration. Please check your network connection and try again.");
        userInputView.AddButton("Exit", OnExitApplication);
        userInputView.AddButton("Retry", OnRetryHosts);
        userInputView.AddButton("Help", OnHelp);
    }

    /// <summary>
    /// Confirming quits the application. Cancel adds no action, and this override calls no base
    /// sign-out.
    /// </summary>
    protected override void OnSignoutButtonClicked()
    {
        IUserInputView userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Exit LorsaniaBuilder?";
        userInputView.AddButton("Yes", OnExitApplication);
        userInputView.AddCancelButton("Cancel");
    }
}
