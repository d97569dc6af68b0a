/*
 * Creates and applies view states. SetViewState and SetViewStateWithPrefs take a whole view state.
 * Separate calls set just its camera position, visibility, task, date time or section tool.
 * Screenshots sit in an observable dictionary keyed by string.
 */
using UnityEngine;

public interface IViewStateController
{
	EventfulDictionary<string, Texture2D> Screenshots { get; }

	void CreateNewViewState(string name, System.Action onCreated = null);
	void SetViewState(ViewState viewState);
	void SetViewStateWithPrefs(ViewState viewState);
	void SetCameraPosition(ViewState viewState);
	void SetVisibility(ViewState viewState);
	void SetTask(ViewState viewState);
	void SetDateTime(ViewState viewState);
	void SetSectionTool(ViewState viewState);
	void SetLocalViewState();
}
