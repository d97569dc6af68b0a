/*
 * Links a TimePick control to the stream timeline's current time as a position within the visible
 * view bounds. A change to either the current time or the bounds moves the picker. Picking a
 * position converts it back to a DateTime through the same bounds and sets the timeline's current
 * time.
 */
using System;
using UnityEngine;
using Deets;
using VALVIDEX.Controller;

[RequireComponent(typeof(TimePick))]
public class StreamTimePick : MonoBehaviour
{
    [field: SerializeField]
    public TimePick TimePick { get; private set; }

    [Inject] public readonly IStreamTimeline StreamTimeline;
    [Inject] public readonly ITimeSpanView TimeSpanView;

    /// <summary>
    /// Editor-time hook that fills in the required TimePick from the same GameObject.
    /// </summary>
    private void OnValidate()
    {
        TimePick = GetComponent<TimePick>();
    }

    private void Start()
    {
        StreamTimeline.CurrentDateTime.OnValueChanged += CurrentDateTimeChanged;
        TimeSpanView.ViewBounds.OnValueChanged += CurrentDateTimeChanged;
        TimePick.OnSetCurrentDateTime += OnSetCurrentDateTime;

        // Initial push so the picker is placed before any change event arrives.
        CurrentDateTimeChanged();
    }

    private void OnDestroy()
    {
        StreamTimeline.CurrentDateTime.OnValueChanged -= CurrentDateTimeChanged;
        TimeSpanView.ViewBounds.OnValueChanged -= CurrentDateTimeChanged;
        TimePick.OnSetCurrentDateTime -= OnSetCurrentDateTime;
    }

    public void CurrentDateTimeChanged()
    {
        // Bounds changes are routed here too, because the same time maps to a new position when
        // the visible window moves.
        TimePick.CurrentDateTimeChanged(TimeSpanView.ViewBounds.Value.InverseLerp(StreamTimeline.CurrentDateTime));
    }

    private void OnSetCurrentDateTime(float normalizedPos)
    {
        DateTime newDateTime = TimeSpanView.ViewBounds.Value.Lerp(normalizedPos);
        StreamTimeline.CurrentDateTime.Value = newDateTime;
    }
}
