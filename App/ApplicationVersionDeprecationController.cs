using System;

public class ApplicationVersionDeprecationController : Zenject.IInitializable, IDisposable
{
	public readonly IApplicationVersioning Versioning;

	public ApplicationVersionDeprecationController(IApplicationVersioning versioning)
	{
		Versioning = versioning;
	}

	// Registered at Initialize (the scene kernel's Start), when the scene's popup factory is enabled: info kept from
	// an earlier load of the scene is shown at once.
	public void Initialize()
	{
		Versioning.InvokeAndRegisterOnValueChangedTo(OnInfoChanged);
	}

	public void Dispose()
	{
		Versioning.OnValueChangedTo -= OnInfoChanged;
	}

	private void OnInfoChanged(ApplicationVersioningInfo info)
	{
		var version = UnityEngine.Application.version;

		// Nothing is shown unless the running version is listed as deprecated.
		if (info == null || !info.TryGetDeprecatedVersion(version, out var deprecatedVersion))
		{
			// there is no deprecated version, just run as usual
			return;
		}

		// create the view
		var ui = IPopupFactory<IUserInputView>.Create();
		// A deprecated entry without its own title uses the default format with the running
		// version inserted.
		ui.Title = !string.IsNullOrEmpty(deprecatedVersion.Title)
			? deprecatedVersion.Title
			: string.Format(info.DefaultDeprecatedVersionTitle, version);

		if (!string.IsNullOrEmpty(deprecatedVersion.Content))
		{
			ui.AddMultiLineTextField(deprecatedVersion.Content);
		}

		// Blocked versions get no continue button, leaving only the download site and exit.
		if (deprecatedVersion.IsBlocked)
		{
			ui.AddMultiLineTextField(info.BlockedVersionMessage);
		}
		else
		{
			ui.AddMultiLineTextField(info.NonBlockedVersionMessage);
			// if its not blocked, give the user the option to continue
			ui.AddButton(info.Continue, () => { });
		}

		// always give the user the option to open the download site
		if (!string.IsNullOrEmpty(info.LatestVersion.URL))
		{
			ui.AddButton(info.OpenDownloadSite,
				() => UnityEngine.Application.OpenURL(info.LatestVersion.URL),
				dontHide: true);
		}

		// always provide the option to exit the application somewhat gracefully
		var cancelButton = ui.AddCancelButton(info.ExitApplication);
		// Exit quits the application on click in addition to closing the popup.
		cancelButton.OnClick += UnityEngine.Application.Quit;
	}
}
