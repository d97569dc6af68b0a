/*
 * Listens for user license errors from the licensing service and routes each one to one of two
 * popups that subclasses supply. The login-menu variant is used when the current scene is the
 * login menu, and the general popup everywhere else. Subclasses can open the contact page through
 * OpenWebsite.
 */
using System;

public abstract class LicenseAlertController : IDisposable
{
	public readonly ILicensing Licensing;
	public readonly ISceneManager SceneManager;
	public readonly IProjectController ProjectController;

	protected const string Website = "https://www.vendor.example/contact-us/product-and-services-enquiries";
    protected const string ErrorHeader = "Invalid License";
    protected const string ErrorMessage = "Please visit our website or contact sales@vendor.example to purchase or renew your license.";

    public LicenseAlertController(ILicensing licensing, ISceneManager sceneManager, IProjectController projectController)
    {
	    Licensing = licensing;
	    SceneManager = sceneManager;
	    ProjectController = projectController;
	    Licensing.OnUserLicenseError += OnUserLicenseError;
    }

    /// <summary>
    /// Must be called to detach from licensing. Until then the service keeps this controller
    /// referenced and keeps delivering errors to it.
    /// </summary>
    public void Dispose()
    {
	    Licensing.OnUserLicenseError -= OnUserLicenseError;
    }

    private void OnUserLicenseError(string email)
    {
	    if (SceneManager.GetCurrentSceneName() != IScenes.LoginMenu)
	    {
		    ShowPopup(email);
		    return;
	    }
	    
	    ShowProjectLoginPopup(email);
    }

    protected abstract void ShowPopup(string email);
    protected abstract void ShowProjectLoginPopup(string email);

    protected void OpenWebsite() => LinkOpener.OpenURL(Website);
}
