/*
 * Keeps the export timeline's ruler and pick marker in step with the project's current time and
 * the video output size. SetRange passes a period to the ruler, takes back its time scale to
 * choose the pick label's format, and places the pick. Changes to the project time move the pick
 * only while the view is active. Aspect-ratio and layout changes redraw from the stored range and
 * pick date, which OnDisable resets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Zenject;

public class ExportTimelineView : MonoBehaviour, IExportTimelineView
{
	[Inject]
	public readonly IProjectTimeline ProjectTimeline;

	[Inject]
	public readonly IPreferences Preferences;

	[field: SerializeField]
	public ExportTimelineTimeScaleView TimeScaleView { get; private set; }

	[field: SerializeField]
	public ExportTimelinePick TimelinePick { get; private set; }

	[field: SerializeField]
	public GameObject Content { get; private set; }

	[field: SerializeField]
	public CanvasScaler CanvasScaler { get; private set; }

	private string _labelFormat;

	private DateTimePeriod _currentRange;

	private DateTime _pickDate;

	private bool _active;

	private const float ReferenceAspectRatio = 16f / 9f;

	/// <summary>
	/// The project-time subscription lasts from Awake to OnDestroy and so survives disabling; the
	/// handler checks _active instead.
	/// </summary>
	protected virtual void Awake()
	{
		ProjectTimeline.CurrentDateTime.OnValueChanged += CurrentDateTimeChanged;
		SetViewActive(isActive: false);
	}

	protected virtual void OnEnable()
	{
		Preferences.VideoWidth.OnValueChanged += AdjustMatchFactor;
		Preferences.VideoHeight.OnValueChanged += AdjustMatchFactor;
		LayoutManager.AfterLayoutChanged += RefreshTimeline;
		AdjustMatchFactor();
	}

	protected virtual void OnDisable()
	{
		Preferences.VideoWidth.OnValueChanged -= AdjustMatchFactor;
		Preferences.VideoHeight.OnValueChanged -= AdjustMatchFactor;
		LayoutManager.AfterLayoutChanged -= RefreshTimeline;
		_currentRange = default(DateTimePeriod);
		_pickDate = default(DateTime);
	}

	protected virtual void OnDestroy()
	{
		ProjectTimeline.CurrentDateTime.OnValueChanged -= CurrentDateTimeChanged;
	}

	private void AdjustMatchFactor()
	{
		// Leans the scaler toward width for wider outputs and toward height for narrower ones,
		// around 0.5 at 16:9. For example, 1920x1080 gives 0.5, and 4:3 gives 0.5 - (1.778 -
		// 1.333), about 0.056.
		float aspectRatio = (float)Preferences.VideoWidth.Value / (float)Preferences.VideoHeight.Value;
		if (aspectRatio > ReferenceAspectRatio)
		{
			float matchFactor = Mathf.Clamp01(0.5f + (aspectRatio - ReferenceAspectRatio));
			CanvasScaler.matchWidthOrHeight = matchFactor;
		}
		else
		{
			float matchFactor = Mathf.Clamp01(0.5f - (ReferenceAspectRatio - aspectRatio));
			CanvasScaler.matchWidthOrHeight = matchFactor;
		}
		RefreshTimeline();
	}

	private void CurrentDateTimeChanged()
	{
		if (_active)
		{
			SetPickPosition(ProjectTimeline.CurrentDateTime.Value);
		}
	}

	private string GetLabelFormat(ExportTimelineTimeScaleView.TimeScale scale)
	{
		DateTime startDateTime = _currentRange.StartDateTime;
		// Periods longer than two years show only month and year on the Years scale.
		bool isLongRange = startDateTime.AddYears(2) < _currentRange.FinishDateTime;
		return scale switch
		{
			ExportTimelineTimeScaleView.TimeScale.Years => isLongRange ? "MMM yy" : "ddd dd MMM yy", 
			ExportTimelineTimeScaleView.TimeScale.Months => "ddd dd MMM yy", 
			ExportTimelineTimeScaleView.TimeScale.Days => "ddd dd MMM yy - HH:00", 
			ExportTimelineTimeScaleView.TimeScale.Hours => "ddd dd MMM yy - HH:mm", 
			ExportTimelineTimeScaleView.TimeScale.Minutes => "ddd dd MMM yy - HH:mm:ss", 
			ExportTimelineTimeScaleView.TimeScale.Seconds => "ddd dd MMM yy - HH:mm:ss", 
			_ => "", 
		};
	}

	private string TrimDot(string text)
	{
		return text.Replace(".", "");
	}

	public void SetRange(DateTimePeriod dateTimePeriod, DateTime firstKeyframeDate)
	{
		_currentRange = dateTimePeriod;
		ExportTimelineTimeScaleView.TimeScale scale = TimeScaleView.SetDateRange(dateTimePeriod);
		_labelFormat = TrimDot(GetLabelFormat(scale));
		SetPickPosition(firstKeyframeDate);
	}

	private void SetPickPosition(DateTime dateTime)
	{
		_pickDate = dateTime;
		// The date's place in the range, from _currentRange.InverseLerp, is passed to the pick as
		// its position.
		double pos = _currentRange.InverseLerp(dateTime);
		TimelinePick.CurrentDateTimeChanged(pos);
		TimelinePick.SetTimeLabel(TrimDot(dateTime.ToString(_labelFormat)));
	}

	public void SetViewActive(bool isActive)
	{
		_active = isActive;
		// Activating moves the pick to the current project time at once; deactivating leaves it
		// where it is.
		CurrentDateTimeChanged();
		Content.SetActive(isActive);
	}

	private void RefreshTimeline()
	{
		// A default range means none has been set since the last enable, so there is nothing to
		// redraw. A default pick date likewise skips placing the pick.
		if (!(_currentRange == default(DateTimePeriod)))
		{
			ExportTimelineTimeScaleView.TimeScale scale = TimeScaleView.SetDateRange(_currentRange);
			_labelFormat = TrimDot(GetLabelFormat(scale));
			if (!(_pickDate == default(DateTime)))
			{
				SetPickPosition(_pickDate);
			}
		}
	}
}
