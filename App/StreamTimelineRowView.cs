/*
 * Draws one stream timeline row: its bars, plus keyframe markers for the datums that pass the
 * filter. SetItem is the entry point, and Refresh, run on filter toggles, calls it again with the
 * current row and view bounds. SetItem rebuilds the bars, filters the datums into Events and calls
 * UpdateKeyframes. UpdateKeyframes fills the keyframe view's dates and positions and the alert and
 * alarm colour maps. GetKeyframeState reads those maps and the selected timestamps while drawing.
 * Pointer handlers convert screen positions into a 0–1 position across the row and look up the bar
 * there for hover popups and clicks.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Zenject;

public class StreamTimelineRowView : RecyclingListViewItem,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerClickHandler
{
    [field: SerializeField] public TimelineBarMaskableGraphic MaskableGraphic { get; private set; }
    [field: SerializeField] public ResourceKeyframeView ResourceKeyframeView { get; private set; }

    public StreamTimelineRow Row { get; private set; }
    public DateTimePeriod ViewBounds { get; private set; }
    public EventfulList<LorsaniaSensGridInstrument.Datum> Events { get; private set; }

    [Inject] public IStreamObjectFollower Follower { get; private set; }
    [Inject] public IInstrumentsTimelineFilter Filter { get; private set; }
    [Inject] public ILorsaniaSensGridAlertSelection AlertsSelection { get; private set; }

    protected virtual void Awake()
    {
        ResourceKeyframeView.GetKeyframeState += GetKeyframeState;
        ResourceKeyframeView.OnKeyframeIndexClicked += SelectKeyframe;

        Filter.ShowAlerts.OnValueChanged += Refresh;
        Filter.ShowNonAlarmAlerts.OnValueChanged += Refresh;
        Filter.ShowAlarms.OnValueChanged += Refresh;
    }

    /// <summary>
    /// Colours are chosen by precedence. A keyframe at the current datum's or current alert's
    /// timestamp is selected: it is green when the label is selected or when a single selected
    /// alert matches the selected alert time, and orange otherwise. An unselected keyframe takes
    /// its alert colour, then its alarm colour, then white. So a datum that is both an alert and an
    /// alarm shows the alert colour.
    /// </summary>
    private KeyFrameState GetKeyframeState(DateTime dateTime)
    {
        var result = new KeyFrameState { Color = Color.white, IsSelected = false, CanDrag = false };

        if (_selectedDateTime == dateTime || _selectedAlertDateTime == dateTime)
        {
            result.IsSelected = true;

            if (Row.Label.IsSelected || (AlertsSelection.TryGetOnlyOne(out var alert) && alert.Date == _selectedAlertDateTime))
            {
                result.Color = _lorsaniaGreen;
            }
            else
            {
                result.Color = _lorsaniaOrange;
            }
        }
        else if (_alertColourMap != null
                    && _alertColourMap.TryGetValue(dateTime, out var color))
        {
            result.Color = color;
        }
        else if (_alarmColourMap != null
                    && _alarmColourMap.TryGetValue(dateTime, out var colour))
        {
            result.Color = colour;
        }

        return result;
    }

    private void Refresh()
    {
        if (Row is null)
        {
            return;
        }
        
        // Only the stored view bounds are used; SetItem is rerun with the current row.
        var (_, viewBounds) = (Row, ViewBounds);
        
        SetItem(viewBounds, Row);
    }

    /// <summary>
    /// Moves the selection-change handlers from the previous row to the new one. Without this, an
    /// old row would keep updating this recycled view.
    /// </summary>
    public void SetItem(DateTimePeriod viewBounds, StreamTimelineRow row)
    {
        if (Row is not null)
        {
            Row.Label.Object.Current.OnValueChanged -= SetSelectedDatumDate;
            Row.Label.Object.CurrentAlert.OnValueChanged -= SetSelectedDatumDate;
        }

        Row = row;
        if (Row is not null)
        {
            Row.Label.Object.Current.OnValueChanged += SetSelectedDatumDate;
            Row.Label.Object.CurrentAlert.OnValueChanged += SetSelectedDatumDate;

            if (Row.Label.Object.Current.Value != null)
                _selectedDateTime = Row.Label.Object.Current.Value.RecordedTimeStamp;

            if (Row.Label.Object.CurrentAlert.Value != null)
                _selectedAlertDateTime = Row.Label.Object.CurrentAlert.Value.RecordedTimeStamp;
        }

        ViewBounds = viewBounds;

        MaskableGraphic.BeginAddBars();
        // Reads the row argument directly, so a null row is not supported here.
        foreach (var bar in row.Bars)
        {
            MaskableGraphic.AddBar(new TimelineBarMaskableGraphic.Bar(bar));
        }
        MaskableGraphic.EndAddBars();

        var events = Row.Label.Object.Item.Data;
        var filteredEvents = new EventfulList<LorsaniaSensGridInstrument.Datum>();
        foreach (var eve in events)
        {
            if (FilterDatum(eve))
                filteredEvents.Add(eve);
        }
        
        // Events is replaced only when the filtered contents differ. An unchanged set keeps the
        // existing list and its subscription.
        if (!CollectionExtensions.ContentsAreEqual(Events?.ToArray(), filteredEvents.ToArray()))
        {
            if (Events is not null)
                Events.OnCollectionModified -= UpdateKeyframes;

            Events = filteredEvents;

            if (Events is not null)
                Events.OnCollectionModified += UpdateKeyframes;
        }

        // This runs even when Events is unchanged, because the view bounds may have moved and
        // marker positions depend on them.
        UpdateKeyframes();
    }

    /// <summary>
    /// The index refers to Events, which lines up with the keyframes because UpdateKeyframes adds
    /// dates in Events order.
    /// </summary>
    private void SelectKeyframe(int index)
    {
        if (Events.IsNullOrEmpty())
        {
            return;
        }

        var e = Events[index];

        if (e is not null)
        {
            Follower.FocusObjectAndTime(Row.Label.Object, e.Timestamp);
        }
    }
    
    protected virtual void OnDestroy()
    {
        if (Events is not null)
            Events.OnCollectionModified -= UpdateKeyframes;

        if (Row is not null)
        {
            Row.Label.Object.Current.OnValueChanged -= SetSelectedDatumDate;
            Row.Label.Object.CurrentAlert.OnValueChanged -= SetSelectedDatumDate;
        }

        ResourceKeyframeView.OnKeyframeIndexClicked -= SelectKeyframe;

        Filter.ShowAlerts.OnValueChanged -= Refresh;
        Filter.ShowNonAlarmAlerts.OnValueChanged -= Refresh;
        Filter.ShowAlarms.OnValueChanged -= Refresh;
    }
    
    /// <summary>
    /// When nothing passes the filter, selection changes are ignored and the stored timestamps stay
    /// as they were.
    /// </summary>
    private void SetSelectedDatumDate()
    {
        if (Events.IsNullOrEmpty())
        {
            return;
        }

        var shouldUpdate = false;

        // The operator |= is used rather than ||, so both timestamps are updated even when the
        // first one already changed.
        shouldUpdate |= UpdateSelectedDateTime(Row.Label.Object.Current.Value?.RecordedTimeStamp, ref _selectedDateTime);
        shouldUpdate |= UpdateSelectedDateTime(Row.Label.Object.CurrentAlert.Value?.RecordedTimeStamp, ref _selectedAlertDateTime);

        if (shouldUpdate)
        {
            UpdateKeyframes();
        }
    }

    /// <summary>
    /// A null timestamp clears the stored value to DateTime.MinValue, which marks no selection. The
    /// method returns true only when the stored value changed. For example, stored 10:00 and null
    /// gives MinValue and true, and null again gives false.
    /// </summary>
    private bool UpdateSelectedDateTime(DateTime? newDateTime, ref DateTime currentDateTime)
    {
        if (newDateTime is not null)
        {
            if (currentDateTime != newDateTime.Value)
            {
                currentDateTime = newDateTime.Value;
                return true;
            }
        }
        else if (currentDateTime != DateTime.MinValue)
        {
            currentDateTime = DateTime.MinValue;
            return true;
        }

        return false;
    }

    private void UpdateKeyframes()
    {
        // Both lists are pooled and released after SetContent, so SetContent must not hold on to
        // them.
        var positions = ObjectPool.AcquireList<double>();
        var states = ObjectPool.AcquireList<bool>();

        var dates = ResourceKeyframeView.KeyframeDates;
        dates.Clear();

        _alertColourMap.Clear();
        _alarmColourMap.Clear();

        if (!Events.IsNullOrEmpty())
        {
            for (var i = 0; i < Events.Count; i++)
            {
                var eventTime = Events[i].Timestamp;
                
                dates.Add(eventTime);
                
                if (Events[i] is LorsaniaSensGridInstrument.DatumAlert alert)
                {
                    // TryAdd keeps the first colour when two events share a timestamp.
                    _alertColourMap.TryAdd(eventTime, alert.Color);
                }
                
                if (Events[i].HasAlarms)
                {
                    _alarmColourMap.TryAdd(eventTime, Events[i].AlarmColour);
                }

                // This gives the event's position as a fraction of ViewBounds, the same 0–1 scale
                // used for bar areas.
                var position = ViewBounds.InverseLerp(eventTime);
                
                positions.Add(position);
                
                states.Add(false);
            }
        }

        ResourceKeyframeView.SetContent(null, positions, states);

        ObjectPool.Release(positions);
        ObjectPool.Release(states);
    }
    
    /// <summary>
    /// There are three independent categories joined with OR. A datum that is both an alert and an
    /// alarm appears if either ShowAlerts or ShowAlarms is on. A plain datum, with no alert type
    /// and no alarms, appears only under ShowNonAlarmAlerts.
    /// </summary>
    private bool FilterDatum(LorsaniaSensGridInstrument.Datum datum)
    {
        if (Filter.ShowAlerts && datum is LorsaniaSensGridInstrument.DatumAlert)
        {
            return true;
        }

        if (Filter.ShowAlarms && datum.HasAlarms)
        {
            return true;
        }

        if (Filter.ShowNonAlarmAlerts && datum is not LorsaniaSensGridInstrument.DatumAlert && !datum.HasAlarms)
        {
            return true;
        }

        return false;
    }

    private bool _pointerEntered;
    private Camera _camera;
    /// <summary>
    /// DateTime.MinValue, the default, means no datum or alert is selected.
    /// </summary>
    private DateTime _selectedDateTime;
    private DateTime _selectedAlertDateTime;

    public void OnPointerEnter(PointerEventData eventData)
    {
        _pointerEntered = true;
        _camera = eventData.enterEventCamera;
        // The loop runs once per frame until OnPointerExit clears _pointerEntered.
        StartCoroutine(UpdateHoverElementNonEditMode());
    }

    /// <summary>
    /// A popup appears after the pointer stays on one bar for hoverDelay seconds. Moving to another
    /// bar hides the old popup and restarts the timer. Moving off all bars hides it, and the popup
    /// is hidden once more when the loop ends.
    /// </summary>
    private IEnumerator UpdateHoverElementNonEditMode()
    {
        StreamTimelineBar lastHoveredBar = null;
        float hoverTime = 0f;
        bool popupShown = false;
        float hoverDelay = 1f;

        while (_pointerEntered)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                rect: RectTransform,
                screenPoint: Input.mousePosition,
                cam: _camera,
                worldPoint: out var position);

            float normalizedPosX = GetNormalizedPos(position.x);

            if (TryGetBar(normalizedPosX, out var overBar))
            {
                if (lastHoveredBar != overBar)
                {
                    lastHoveredBar?.OnShowPopup?.Invoke(RectTransform, false);
                    hoverTime = 0f;
                    popupShown = false;
                    lastHoveredBar = overBar;
                }

                hoverTime += Time.deltaTime;

                if (!popupShown && hoverTime >= hoverDelay)
                {
                    overBar.OnShowPopup?.Invoke(RectTransform, true);
                    popupShown = true;
                }
            }
            else
            {
                lastHoveredBar?.OnShowPopup?.Invoke(RectTransform, false);
                lastHoveredBar = null;
            }

            yield return null;
        }

        lastHoveredBar?.OnShowPopup?.Invoke(RectTransform, false);
    }

    public void OnPointerExit(PointerEventData pointer)
    {
        _pointerEntered = false;
    }

    public void OnPointerClick(PointerEventData pointer)
    {
        // Drags and any button other than the left button (index 0) are ignored.
        if (pointer.dragging || pointer.button != 0)
        {
            return;
        }

        float normalizedPosX = GetNormalizedPos(pointer.GetWorldPosition().x);

        if (!TryGetBar(normalizedPosX, out var overBar))
        {
            return;
        }

        // Only a click count of exactly 2 counts as a double click. A third click in the same
        // series falls through to OnClicked.
        if (pointer.clickCount == 2)
        {
            overBar.OnDoubleClicked?.Invoke();
            return;
        }

        overBar.OnClicked?.Invoke();
    }

    /// <summary>
    /// Bounds are inclusive, and the first matching bar in Row.Bars order wins.
    /// </summary>
    private bool TryGetBar(double normalizedPosition, out StreamTimelineBar bar)
    {
        bar = null;

        foreach (var b in Row.Bars)
        {
            if (b.Area.min <= normalizedPosition && b.Area.max >= normalizedPosition)
            {
                bar = b;
                return true;
            }
        }

        return bar is not null;
    }

    /// <summary>
    /// The result is clamped to 0–1. For example, with a rect at x=100 and width 200, a world x of
    /// 150 gives 0.25 and a world x of 350 gives 1.
    /// </summary>
    private float GetNormalizedPos(float worldPosX)
    {
        var worldRect = RectTransform.GetWorldRect();
        return Mathf.Clamp01((worldPosX - worldRect.x) / worldRect.width);
    }

    private Color _lorsaniaOrange = new Color32(244, 132, 36, byte.MaxValue);
    private Color _lorsaniaGreen = new Color32(77, 177, 73, byte.MaxValue);

    /// <summary>
    /// Both maps are rebuilt by UpdateKeyframes and read by GetKeyframeState, keyed by event
    /// timestamp.
    /// </summary>
    private readonly Dictionary<DateTime, Color> _alertColourMap = new Dictionary<DateTime, Color>();
    private readonly Dictionary<DateTime, Color> _alarmColourMap = new Dictionary<DateTime, Color>();
}
