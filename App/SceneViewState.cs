/*
 * Holds the scene view's display mode: three mutually exclusive modes (All, SceneFilter, FourDee)
 * persisted in local prefs. It also holds a timeline filter mode and a derived flag saying whether
 * the scene filter should sync. Turning one mode on sets the other two off, while turning one off
 * leaves the others as they are. After each mode change, and whenever the filter's LinkedElements
 * or Enabled4D settings change, it recomputes whether timeline controls should be visible. Dispose
 * removes all of its subscriptions.
 */
using Zenject;

public class SceneViewState : ISceneViewState
{
	private const string PrefKeyPrefix = "SceneViewState.";
	/// <summary>
	/// All mode defaults to on and the other two modes to off. The timeline filter mode and sync
	/// flag are not persisted.
	/// </summary>
	public EventfulValue<bool> AllModeActive { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(AllModeActive), defaultValue: true);
	public EventfulValue<bool> SceneFilterModeActive { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(SceneFilterModeActive), defaultValue: false);
	public EventfulValue<bool> FourDeeModeActive { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(FourDeeModeActive), defaultValue: false);
	public EventfulValue<TimelineFilterMode> TimelineFilterMode { get; } = new EventfulValue<TimelineFilterMode>();
	public EventfulValue<bool> SyncSceneFilter { get; } = new EventfulValue<bool>();

	private readonly ISceneFilterSettings Settings;
	private readonly IProjectTimeline ProjectTimeline;

	public SceneViewState(ISceneFilterSettings settings, IProjectTimeline projectTimeline)
	{
		Settings = settings;
		ProjectTimeline = projectTimeline;

		// Handlers run in this order, so if stored prefs have both All and FourDee on, the All
		// handler runs first and sets FourDee off.
		AllModeActive.InvokeAndRegisterOnValueChangedTo(HandleAllModeActiveChanged);
		SceneFilterModeActive.InvokeAndRegisterOnValueChangedTo(HandleSceneFilterModeActiveChanged);
		FourDeeModeActive.InvokeAndRegisterOnValueChangedTo(HandleFourDModeActiveChanged);

		Settings.LinkedElements.OnValueChanged += Refresh4DModeActive;
		Settings.Enabled4D.OnValueChanged += Refresh4DModeActive;

		TimelineFilterMode.OnValueChanged += HandleSceneFilterModeChanged;
		SceneFilterModeActive.OnValueChanged += HandleSceneFilterModeChanged;
		// Called once so SyncSceneFilter matches the initial values before any change event.
		HandleSceneFilterModeChanged();
	}

	public void Dispose()
	{
		AllModeActive.OnValueChangedTo -= HandleAllModeActiveChanged;
		SceneFilterModeActive.OnValueChangedTo -= HandleSceneFilterModeActiveChanged;
		FourDeeModeActive.OnValueChangedTo -= HandleFourDModeActiveChanged;

		Settings.LinkedElements.OnValueChanged -= Refresh4DModeActive;
		Settings.Enabled4D.OnValueChanged -= Refresh4DModeActive;


		TimelineFilterMode.OnValueChanged -= HandleSceneFilterModeChanged;
		SceneFilterModeActive.OnValueChanged -= HandleSceneFilterModeChanged;
	}

	private void HandleAllModeActiveChanged(bool isActive)
	{
		if(isActive == false)
		{
			return;
		}

		SceneFilterModeActive.Value = false;
		FourDeeModeActive.Value = false;

		Refresh4DModeActive();
	}

	private void HandleSceneFilterModeActiveChanged(bool isActive)
	{
		if(isActive == false)
		{
			return;
		}

		AllModeActive.Value = false;
		FourDeeModeActive.Value = false;

		Refresh4DModeActive();
	}

	private void HandleFourDModeActiveChanged(bool isActive)
	{
		if(isActive == false)
		{
			// Turning 4D off can still leave timeline controls visible through the scene-filter
			// path, so visibility is recomputed.
			Refresh4DModeActive();
			return;
		}

		AllModeActive.Value = false;
		SceneFilterModeActive.Value = false;

		Refresh4DModeActive();
	}

	private void Refresh4DModeActive()
	{
		ProjectTimeline.ControlsVisibilityToggle.Value = Is4DModeActive();
	}

	private bool Is4DModeActive()
	{
		// Timeline controls show when 4D mode is on, or when scene-filter mode is on with both
		// linked elements and 4D enabled in the filter settings.
		return FourDeeModeActive.Value || (SceneFilterModeActive.Value && Settings.LinkedElements.Value && Settings.Enabled4D.Value);
	}

	private void HandleSceneFilterModeChanged()
	{
		// SceneFilter mode follows whether scene-filter mode is active, BIMSelection always syncs,
		// and any other mode does not.
		var useSceneFilter = TimelineFilterMode.Value switch
		{
			global::TimelineFilterMode.SceneFilter => SceneFilterModeActive.Value,
			global::TimelineFilterMode.BIMSelection => true,
			_ => false
		};

		SyncSceneFilter.Value = useSceneFilter;
	}
}
