/*
 * Panel of visibility toggles plus a path-range dropdown. Four toggles (measurements, workzones,
 * paths, annotations) only forward user changes as events and are set back through Set without
 * raising them. The other seven toggles and the dropdown are bound directly to injected settings
 * in Awake and unbound in OnDestroy. The BIM visualisation toggle is interactable only while a
 * preference allows it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class VisibilitySettingsView : MonoBehaviour, IVisibilitySettingsView
{
	/// <summary>
	/// These injected settings are read in Awake, so they must be injected before it runs.
	/// </summary>
	[Inject] public readonly IDashboardData Data;
	[Inject] public readonly ISectioningSettings Settings;
	[Inject] public readonly IStreamObjectSettings StreamObjectSettings;
	[Inject] public readonly IBimCvsPrefs BimCvsPrefs;
	
	[field: Header("Toggles")]
	[field: SerializeField] public Toggle MeasurementsToggle { get; private set; }
	[field: SerializeField] public Toggle WorkzonesToggle { get; private set; }
	[field: SerializeField] public Toggle PathsToggle { get; private set; }
	[field: SerializeField] public Toggle AnnotationsToggle { get; private set; }
	[field: SerializeField] public Toggle DashboardToggle { get; private set; }
	[field: SerializeField] public Toggle SectioningToggle { get; private set; }
	[field: SerializeField] public Toggle BIMVisualisationToggle { get; private set; }
	[field: SerializeField] public Toggle ObjectStreamIconToggle { get; private set; }
	[field: SerializeField] public Toggle ObjectStreamLabelToggle { get; private set; }
	[field: SerializeField] public Toggle ObjectStreamAlarmToggle { get; private set; }
	[field: SerializeField] public Toggle ObjectStreamPathToggle { get; private set; }
	[field: Header("Dropdowns")]
	[field: SerializeField] public TMP_Dropdown PathRangeDropdown { get; private set; }



	/// <summary>
	/// Each event starts with an empty delegate, so raising it needs no null check when there are
	/// no subscribers.
	/// </summary>
	public event Action<bool> OnHideMeasurementsToggled = delegate { };
	public event Action<bool> OnHideWorkzonesToggled = delegate { };
	public event Action<bool> OnHidePathsToggled = delegate { };
	public event Action<bool> OnHideAnnotationsToggled = delegate { };

	protected virtual void Awake()
	{
		MeasurementsToggle.onValueChanged.AddListener(isOn => OnHideMeasurementsToggled(isOn));
		WorkzonesToggle.onValueChanged.AddListener(isOn => OnHideWorkzonesToggled(isOn));
		PathsToggle.onValueChanged.AddListener(isOn => OnHidePathsToggled(isOn));
		AnnotationsToggle.onValueChanged.AddListener(isOn => OnHideAnnotationsToggled(isOn));

		DashboardToggle.Bind(Data.ShowOverlay);
		SectioningToggle.Bind(Settings.ShowOverlay);
		BIMVisualisationToggle.Bind(BimCvsPrefs.EnableVisualisation);
		ObjectStreamIconToggle.Bind(StreamObjectSettings.IconsVisible);
		ObjectStreamLabelToggle.Bind(StreamObjectSettings.LabelsVisible);
		ObjectStreamAlarmToggle.Bind(StreamObjectSettings.AlarmsVisible);
		ObjectStreamPathToggle.Bind(StreamObjectSettings.PathsVisible);

		PathRangeDropdown.ClearOptions();
		// The options are replaced with the InstrumentPathRange names, and the binding below then
		// selects among them by PathRangeIndex.
		PathRangeDropdown.AddOptions(EnumNames<InstrumentPathRange>.Names);
		PathRangeDropdown.Bind(StreamObjectSettings.PathRangeIndex);
		// This applies the current value at once and then follows later changes. The handler is
		// removed again in OnDestroy.
		BimCvsPrefs.ToggleInteractable.InvokeAndRegisterOnValueChangedTo(SetBimToggleInteractable);
	}

	private void OnDestroy()
	{
		// Unbinding mirrors Awake so the settings stop driving toggles after this view is
		// destroyed.
		DashboardToggle.UnBind(Data.ShowOverlay);
		SectioningToggle.UnBind(Settings.ShowOverlay);
		BIMVisualisationToggle.UnBind(BimCvsPrefs.EnableVisualisation);
		ObjectStreamIconToggle.UnBind(StreamObjectSettings.IconsVisible);
		ObjectStreamLabelToggle.UnBind(StreamObjectSettings.LabelsVisible);
		ObjectStreamPathToggle.UnBind(StreamObjectSettings.PathsVisible);
		ObjectStreamAlarmToggle.UnBind(StreamObjectSettings.AlarmsVisible);
		PathRangeDropdown.UnBind(StreamObjectSettings.PathRangeIndex);
		BimCvsPrefs.ToggleInteractable.OnValueChangedTo -= SetBimToggleInteractable;
	}

	private void SetBimToggleInteractable(bool isOn)
    {
        BIMVisualisationToggle.SetInteractable(isOn);
	}

    /// <summary>
    /// SetIsOnWithoutNotify updates the toggles without raising onValueChanged, so state pushed in
    /// here does not echo back through the OnHide events.
    /// </summary>
    public void Set(bool measurementsOn, bool workzonesOn, bool pathsOn, bool annotationsOn)
	{
		MeasurementsToggle.SetIsOnWithoutNotify(measurementsOn);
		WorkzonesToggle.SetIsOnWithoutNotify(workzonesOn);
		PathsToggle.SetIsOnWithoutNotify(pathsOn);
		AnnotationsToggle.SetIsOnWithoutNotify(annotationsOn);
	}
}
