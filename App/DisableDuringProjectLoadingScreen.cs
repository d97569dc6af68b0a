/*
 * Hides its own GameObject while the project loading screen is showing and shows it again when the
 * screen hides. It does nothing if no loading screen view was injected.
 */
using UnityEngine;

public class DisableDuringProjectLoadingScreen : MonoBehaviour
{
	[InjectOptional] public readonly IProjectLoadingScreenView ProjectLoadingScreenView;

	protected virtual void Awake()
	{
		if (ProjectLoadingScreenView == null)
		{
			return;
		}
		ProjectLoadingScreenView.OnShowHide += OnShowHide;
		// Applies the current state at once, because the event only reports later changes. A true
		// result from TryGetData is passed on as "showing".
		OnShowHide(ProjectLoadingScreenView.TryGetData(out _));
	}

	protected virtual void OnDestroy()
	{
		if (ProjectLoadingScreenView == null)
		{
			return;
		}
		ProjectLoadingScreenView.OnShowHide -= OnShowHide;
	}

	private void OnShowHide(bool isShowingLoadingScreen)
	{
		gameObject.SetActive(!isShowingLoadingScreen);
	}
}
