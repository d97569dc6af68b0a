using System;
using UnityEngine;

/// <summary>
/// Drives the login menu: loads the region list and hosts, signs in with the main token (which the
/// licence check guards), and moves on to the project menu. Subclasses show the failure popups.
/// </summary>
public abstract class LoginController : ILoginController, IInitializable, IDisposable
{
    protected const string HelpUrl = "https://www.vendor.example/help";

    public readonly ILoginPrefs LoginPrefs;
    public readonly IAuthTokens AuthTokens;
    public readonly IMainToken MainToken;
    public readonly IOfflineMode OfflineMode;
    public readonly IAdminMode AdminMode;
    public readonly ILoginView LoginView;
    public readonly IProjectController ProjectController;
    public readonly ILicensing Licensing;
    public readonly ICurrentProjectUserPermissions CurrentProjectUserPermissions;
    public readonly IConfigApi ConfigApi;
    public readonly IRegions Regions;

    public event Action OnAuthenticated = () => { };

    protected LoginController(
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
        IRegions regions)
    {
        LoginPrefs = loginPrefs;
        AuthTokens = authTokens;
        MainToken = mainToken;
        OfflineMode = offlineMode;
        AdminMode = adminMode;
        LoginView = loginView;
        ProjectController = projectController;
        Licensing = licensing;
        CurrentProjectUserPermissions = currentProjectUserPermissions;
        ConfigApi = configApi;
        Regions = regions;

        ConfigApi.OnLoadRegionAuthsFailed += OnLoadRegionAuthsFailed;
        ConfigApi.OnLoadHostsFailed += OnLoadHostsFailed;
        Regions.OnRegionsSet += OnRegionsSet;
        LoginView.OnOfflineClicked += OnOfflineClicked;
        LoginView.OnAdminModeChanged += OnAdminModeChanged;
        LoginView.OnRegionChanged += OnRegionChanged;
        LoginView.OnContinueClicked += OnContinueClicked;
        LoginView.OnOpenLink += OnHelp;
        LoginView.OnSignin += OnSignin;
        LoginView.OnSignout += Signout;
        LoginView.OnSignoutButtonClicked += OnSignoutButtonClicked;
    }

    /// <summary>
    /// Back at the login menu no project is open and the app is online. Regions load once per
    /// session; a return to login reuses them. A token already held is replayed by AddListener.
    /// </summary>
    public void Initialize()
    {
        OfflineMode.Value = false;
        CurrentProjectUserPermissions.ResetValue();
        if (Regions.Auths == null) ConfigApi.StartLoadRegionAuths();
        else OnRegionsSet();
        MainToken.AddListener(OnTokenAuthenticated, OnUserIdentified, LoginView.Refreshing, LoginView.Refreshed);
    }

    public virtual void Dispose()
    {
        MainToken.RemoveListener(OnTokenAuthenticated, OnUserIdentified, LoginView.Refreshing, LoginView.Refreshed);
        ConfigApi.OnLoadRegionAuthsFailed -= OnLoadRegionAuthsFailed;
        ConfigApi.OnLoadHostsFailed -= OnLoadHostsFailed;
        Regions.OnRegionsSet -= OnRegionsSet;
        LoginView.OnOfflineClicked -= OnOfflineClicked;
        LoginView.OnAdminModeChanged -= OnAdminModeChanged;
        LoginView.OnRegionChanged -= OnRegionChanged;
        LoginView.OnContinueClicked -= OnContinueClicked;
        LoginView.OnOpenLink -= OnHelp;
        LoginView.OnSignin -= OnSignin;
        LoginView.OnSignout -= Signout;
        LoginView.OnSignoutButtonClicked -= OnSignoutButtonClicked;
    }

    protected abstract void OnLoadRegionAuthsFailed();
    protected abstract void OnLoadHostsFailed();

    /// <summary>
    /// Signs out unless a subclass asks first.
    /// </summary>
    protected virtual void OnSignoutButtonClicked() => Signout();

    protected void OnExitApplication() => Application.Quit();
    protected void OnRetryAuths() => ConfigApi.StartLoadRegionAuths();
    protected void OnRetryHosts() => ConfigApi.StartLoadHosts();
    protected void OnHelp() => LinkOpener.OpenURL(HelpUrl);

    private void OnRegionsSet() => LoginView.SetRegionDropdownOptions(Regions.DisplayNames, Regions.Auth.DisplayName);

    /// <summary>
    /// A token belongs to the region's tenant, so a new region signs the user out.
    /// </summary>
    private void OnRegionChanged(int regionIndex)
    {
        if (!ConfigApi.SetRegion(regionIndex)) return;
        AuthTokens.ClearAllTokens();
        Licensing.Signout();
        LoginView.Signout();
    }

    private void OnAdminModeChanged(bool value) => LoginPrefs.AdminMode.Value = value;

    private void OnSignin() => MainToken.BeginAuthentication();

    private void OnTokenAuthenticated() => OnAuthenticated();

    private void OnUserIdentified()
    {
        LoginView.Authenticated(MainToken.GetUserId());
        LoginView.EnableAdminToggle(Features.AdminMode.Level == FeatureLevel.Advanced, LoginPrefs.AdminMode.Value);
        MainToken.GetProfilePicture(LoginView.SetProfilePicture);
    }

    /// <summary>
    /// Only a signed-in user (whose token passed the licence check) goes on to the project menu.
    /// </summary>
    private void OnContinueClicked()
    {
        if (!MainToken.IsAuthenticated()) return;
        AuthTokens.Startup();
        ProjectController.LoadProjectMenu();
    }

    /// <summary>
    /// Offline work still needs a signed-in user.
    /// </summary>
    private void OnOfflineClicked()
    {
        if (!MainToken.IsAuthenticated()) return;
        OfflineMode.Value = true;
        ProjectController.LoadProjectMenu();
    }

    private void Signout()
    {
        MainToken.Signout();
        AuthTokens.ClearAllTokens();
        Licensing.Signout();
        LoginView.Signout();
    }
}
