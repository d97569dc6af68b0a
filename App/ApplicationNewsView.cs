/*
 * Shows the last entry of the versioning info's news list as a header, body and link button, and
 * hides itself when there is no news. It subscribes to the versioning value in Awake and
 * unsubscribes in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The latest news view
/// </summary>
public class ApplicationNewsView : MonoBehaviour
{
	[Inject]
	public readonly IApplicationVersioning Versioning;

	[field: SerializeField]
	public TMP_Text HeaderText { get; private set; }

	[field: SerializeField]
	public TMP_Text BodyText { get; private set; }

	[field: SerializeField]
	public TMP_Text ButtonText { get; private set; }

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
		var news = info?.News;

		if (news.IsNullOrEmpty())
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		// ^1 takes the final element, so the last item in the list is the one shown; with one
		// entry it is that entry.
		var latest = news[^1];
		HeaderText.text = latest.Title;
		BodyText.text = latest.Content;
		// A null or empty per-item label falls back to the info-wide default label.
		ButtonText.text = !string.IsNullOrEmpty(latest.ButtonLabel) ? latest.ButtonLabel : info.DefaultNewsButtonLabel;
		Button.onClick.SetListener(() => Application.OpenURL(latest.URL));
	}
}
