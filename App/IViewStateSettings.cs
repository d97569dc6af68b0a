/*
 * Local preferences for the local and default view states, plus one flag each for camera position,
 * visibility set, selection, task, date and section tool.
 */
using static LocalPrefs;

public interface IViewStateSettings
{
	ILocalPref<ViewState> LocalViewState { get; }
	ILocalPref<ViewState> DefaultViewState { get; }
	ILocalPref<bool> CameraPosition { get; }
	ILocalPref<bool> VisbilitySet { get; }
	ILocalPref<bool> Selection { get; }
	ILocalPref<bool> Task { get; }
	ILocalPref<bool> Date { get; }
	ILocalPref<bool> SectionTool { get; }
}
