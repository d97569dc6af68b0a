/*
 * Listens to the shared versioning value and shows this object, with a message and a download
 * button, only while the reported latest version differs from the running build; otherwise it
 * hides itself. The handler is registered in Awake and removed in OnDestroy, so a destroyed view
 * gets no more updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Shows a notice when a newer application version is available
/// </summary>
public class ApplicationLatestVersionView : MonoBehaviour
{
	[Inject]
	public readonly IApplicationVersioning Versioning;

	[field: SerializeField]
	public TMP_Text Text { get; private set; }

	[field: SerializeField]
	public Button Button { get; private set; }

	protected virtual void Awake()
	{
		Versioning.InvokeAndRegisterOnValueChangedTo(OnInfoChanged);
	}

	protected virtual void OnDestroy()
	{
		Versioning.OnValueChangedTo -= OnInfoChanged;
	}

	private void OnInfoChanged(ApplicationVersioningInfo info)
	{
		var latest = info?.LatestVersion;
		var version = Application.version;

		// Null info or no latest version hides the view; the check is plain string equality, so
		// any differing version string shows it.
		if (latest == null || version == latest.Version)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		Text.text = $"Lorsania Builder v{latest.Version} is now available";
		Button.onClick.SetListener(() => Application.OpenURL(latest.URL));
	}
}
