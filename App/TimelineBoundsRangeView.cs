/*
 * Shows and edits a playback window inside a longer stream date range, drawn as a bar with a min
 * and a max end, each with a text bubble. Pointer input writes a new DateTimePeriod to
 * StreamPlaybackBounds. A click or drag on the view area recentres the window at the pointer and
 * keeps its length, a drag on either handle or its bubble moves that end, and a double click on a
 * bubble opens a calendar popup for that end. Input handlers only reorder the bubbles; the bar
 * anchors, texts and bubble offsets are redrawn in OnDateRangeChanged, which is registered on the
 * bounds in Awake. _isCurrentlyMin is set on pointer down and flipped when a drag crosses the
 * other end, and it decides which end a drag or double click edits.
 */
using System;
using TMPro;
using Lorsania;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class TimelineBoundsRangeView : MonoBehaviour
{
    [field: Header("Texts")]
    [field: SerializeField] public TMP_Text MinText { get; private set; }
    [field: SerializeField] public TMP_Text MaxText { get; private set; }
    [field: Header("Pointer Handlers")]
    [field: SerializeField] public PointerHandler ViewBounds { get; private set; }
    [field: SerializeField] public PointerHandler MinTimePointerHandler { get; private set; }
    [field: SerializeField] public PointerHandler MaxTimePointerHandler { get; private set; }
    [field: SerializeField] public PointerHandler MinHandle { get; private set; }
    [field: SerializeField] public PointerHandler MaxHandle { get; private set; }
    [field: Header("Rect Transforms")]
    [field: SerializeField] public RectTransform RangeBar { get; private set; }
    [field: SerializeField] public RectTransform ViewBoundsRect { get; private set; }
    [field: SerializeField] public RectTransform MinTextBubble { get; private set; }
    [field: SerializeField] public RectTransform MaxTextBubble { get; private set; }
    
    [Inject] private readonly IStreamTimelinePlaybackControls _playbackControls;
    [Inject] private readonly IStreamTimeline _streamTimeline;
    
    /// <summary>
    /// Minimum width assumed for a bubble when checking whether it overflows the view edges.
    /// </summary>
    private const float _bubbleSize = 110;
    private bool _isCurrentlyMin;
    private TimeSpan _timeSpanBetweenBounds;

    /// <summary>
    /// Every subscription here has a matching removal in OnDestroy, so a handler added to one must
    /// be removed in the other. Bubbles and handles share the same begin and drag handlers, so
    /// either one starts the same drag.
    /// </summary>
    protected virtual void Awake()
    {
        //initalise the events
        ViewBounds.OnPointerClick += OnViewBoundsClickedOrDragged;
        ViewBounds.OnDrag += OnViewBoundsClickedOrDragged;

        MinTimePointerHandler.OnPointerDown += OnBeginDragMin;
        MaxTimePointerHandler.OnPointerDown += OnBeginDragMax;
        MinHandle.OnPointerDown += OnBeginDragMin;
        MaxHandle.OnPointerDown += OnBeginDragMax;

        MinTimePointerHandler.OnDrag += OnHandleDragged;
        MaxTimePointerHandler.OnDrag += OnHandleDragged;
        MinHandle.OnDrag += OnHandleDragged;
        MaxHandle.OnDrag += OnHandleDragged;

        MaxTimePointerHandler.OnPointerClick += OnBubbleClicked;
        MinTimePointerHandler.OnPointerClick += OnBubbleClicked;

        // OnDateRangeChanged is attached to the bounds' OnValueChanged, which OnDestroy detaches
        // again.
        _playbackControls.StreamPlaybackBounds.InvokeAndRegisterOnValueChanged(OnDateRangeChanged);
    }

    protected virtual void OnDestroy()
    {
        ViewBounds.OnPointerClick -= OnViewBoundsClickedOrDragged;
        ViewBounds.OnDrag -= OnViewBoundsClickedOrDragged;

        MinTimePointerHandler.OnPointerDown -= OnBeginDragMin;
        MaxTimePointerHandler.OnPointerDown -= OnBeginDragMax;
        MinHandle.OnPointerDown -= OnBeginDragMin;
        MaxHandle.OnPointerDown -= OnBeginDragMax;

        MinTimePointerHandler.OnDrag -= OnHandleDragged;
        MaxTimePointerHandler.OnDrag -= OnHandleDragged;
        MinHandle.OnDrag -= OnHandleDragged;
        MaxHandle.OnDrag -= OnHandleDragged;

        MaxTimePointerHandler.OnPointerClick -= OnBubbleClicked;
        MinTimePointerHandler.OnPointerClick -= OnBubbleClicked;

        _playbackControls.StreamPlaybackBounds.OnValueChanged -= OnDateRangeChanged;
    }

    private void OnBubbleClicked(PointerEventData pointer)
    {
        // Only a double click opens the popup; single clicks are left to the drag handlers.
        if (pointer.clickCount != 2) return;

        // The end to edit comes from _isCurrentlyMin, set by the pointer-down handler of the same
        // bubble. It is copied into isMin so the popup callback still edits that end if a later
        // drag flips the flag.
        var isMin = _isCurrentlyMin;
        // The limits keep the picked date between the stream's edge and the other current end: the
        // min end may range from the stream start to the current finish, the max end from the
        // current start to the stream finish.
        DateTime minLimit = isMin
            ? _streamTimeline.StreamDateRange.Value.StartDateTime
            : _playbackControls.StreamPlaybackBounds.Value.StartDateTime;
        DateTime maxLimit = isMin 
            ? _playbackControls.StreamPlaybackBounds.Value.FinishDateTime
            : _streamTimeline.StreamDateRange.Value.FinishDateTime;
        DateTime beginDateTime = isMin
            ? _playbackControls.StreamPlaybackBounds.Value.StartDateTime
            : _playbackControls.StreamPlaybackBounds.Value.FinishDateTime;

        IPopupFactory<ICalendarView>.Create()
            .Set("Go To Date", beginDateTime, dateTime =>
                {
                    // The callback rereads the other end when the date is picked, so it keeps any
                    // change made while the popup was open.
                    if(isMin)
                        _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(dateTime, 
                            _playbackControls.StreamPlaybackBounds.Value.FinishDateTime);
                    else
                        _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(
                            _playbackControls.StreamPlaybackBounds.Value.StartDateTime,
                            dateTime);
                },
            minLimit,
            maxLimit
            );
    }

    private void OnViewBoundsClickedOrDragged(PointerEventData pointer)
    {
        var rect = ViewBoundsRect.GetWorldRect();
        // Pointer x as a fraction of the view area, clamped to 0 to 1 so drags past its edges pin
        // to the stream ends.
        var x = Mathf.Clamp01((pointer.GetWorldPosition().x - rect.x) / rect.width);

        DateTime pointerDate = _streamTimeline.StreamDateRange.Value.Lerp(x);

        DateTime minDate = _playbackControls.StreamPlaybackBounds.Value.StartDateTime;
        DateTime maxDate = _playbackControls.StreamPlaybackBounds.Value.FinishDateTime;
        // The window keeps its length and is centred on the pointer date, then shifted back inside
        // the stream range if an end spills over. For example, a 20 day window on a 100 day stream
        // with the pointer at day 5 would start at day -5, so it becomes days 0 to 20.
        _timeSpanBetweenBounds = maxDate - minDate;
        TimeSpan halfTimeSpan = _timeSpanBetweenBounds / 2;
        var newMinDate = pointerDate - halfTimeSpan;
        var newMaxDate = pointerDate + halfTimeSpan;

        if (newMinDate < _streamTimeline.StreamDateRange.Value.StartDateTime)
        {
            newMinDate = _streamTimeline.StreamDateRange.Value.StartDateTime;
            newMaxDate = newMinDate + _timeSpanBetweenBounds;
        }
        else if (newMaxDate > _streamTimeline.StreamDateRange.Value.FinishDateTime)
        {
            newMaxDate = _streamTimeline.StreamDateRange.Value.FinishDateTime;
            newMinDate = newMaxDate - _timeSpanBetweenBounds;
        }

        _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(newMinDate, newMaxDate);
    }

    private void OnBeginDragMin(PointerEventData pointer)
    {
        // Making the bubble the last sibling draws it over the other bubble while its end is being
        // edited.
        _isCurrentlyMin = true;
        MinTextBubble.SetAsLastSibling();
    }

    private void OnBeginDragMax(PointerEventData pointer)
    {
        _isCurrentlyMin = false;
        MaxTextBubble.SetAsLastSibling();
    }

    private void OnHandleDragged(PointerEventData pointer)
    {
        var rect = ViewBoundsRect.GetWorldRect();
        var x = Mathf.Clamp01((pointer.GetWorldPosition().x - rect.x) / rect.width);

        var pointerDate = _streamTimeline.StreamDateRange.Value.Lerp(x);
        var minDate = _playbackControls.StreamPlaybackBounds.Value.StartDateTime;
        var maxDate = _playbackControls.StreamPlaybackBounds.Value.FinishDateTime;

        // Crossing the other end swaps roles instead of producing an inverted period: the old max
        // becomes the start, the pointer becomes the finish, and the drag continues as the max
        // end. For example, dragging min to 11:00 past a max of 10:00 gives 10:00 to 11:00.
        if (_isCurrentlyMin)
        {
            if (pointerDate >= maxDate)
            {
                _isCurrentlyMin = false;
                _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(maxDate, pointerDate);
                MaxTextBubble.SetAsLastSibling();
            }
            else
            {
                _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(pointerDate, maxDate);
                MinTextBubble.SetAsLastSibling();
            }
        }
        else
        {
            // Mirror case for the max end: reaching or passing the start makes the pointer the new
            // start and hands the drag to the min end.
            if (pointerDate <= minDate)
            {
                _isCurrentlyMin = true;
                _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(pointerDate, minDate);
                MinTextBubble.SetAsLastSibling();
            }
            else
            {
                _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(minDate, pointerDate);
                MaxTextBubble.SetAsLastSibling();
            }
        }
    }

    private void OnDateRangeChanged()
    {
        // The bounds are mapped to fractions of the stream range and clamped, so a window partly
        // outside the stream still fits on the bar. The fractions become the bar's horizontal
        // anchors.
        var startT = Mathf.Clamp01(
            (float) _streamTimeline.StreamDateRange.Value.InverseLerp(
                _playbackControls.StreamPlaybackBounds.Value.StartDateTime));
        var finishT = Mathf.Clamp01(
            (float) _streamTimeline.StreamDateRange.Value.InverseLerp(
                _playbackControls.StreamPlaybackBounds.Value.FinishDateTime));

        RangeBar.anchorMin = new Vector2(startT, RangeBar.anchorMin.y);
        RangeBar.anchorMax = new Vector2(finishT, RangeBar.anchorMax.y);

        // "g" gives the current culture's short date and short time.
        MinText.text = _playbackControls.StreamPlaybackBounds.Value.StartDateTime.ToString("g");
        MaxText.text = _playbackControls.StreamPlaybackBounds.Value.FinishDateTime.ToString("g");

        // Bubbles are placed after the anchors are set because their positions are read from
        // RangeBar's anchors.
        UpdateTextBubblePosition(MinTextBubble, true);
        UpdateTextBubblePosition(MaxTextBubble, false);
    }

    private void UpdateTextBubblePosition(RectTransform textBubble, bool isMinBubble)
    {
        float anchorX = isMinBubble ? RangeBar.anchorMin.x : RangeBar.anchorMax.x;
        // Before any overflow correction, the min bubble sits 1 unit left of its end and the max
        // bubble 1 unit right.
        float padding = isMinBubble ? -1 : 1;

        var viewBoundsRect = ViewBoundsRect.GetWorldRect();
        // xMin cancels out, leaving the end's distance from the view's left edge.
        var position = viewBoundsRect.xMin + anchorX * viewBoundsRect.width  - viewBoundsRect.xMin;
        var editWidth = Mathf.Max(textBubble.rect.width, _bubbleSize);
        
        if (isMinBubble)
        {
            // The min bubble is treated as reaching editWidth left of its end and is pushed right
            // by any overflow past the left edge. For example, a 500 wide view with the end at 0.1
            // gives position 50, overflow -60 and offset -1 + 60 = 59.
            var offsetOfBubbleMin = position - editWidth;
            if (offsetOfBubbleMin < 0)
            {
                float excessWidth = offsetOfBubbleMin;
                padding -= excessWidth;
            }
        }
        else
        {
            // The max bubble is mirrored: an end at 0.95 of 500 gives 475 + 110 = 585, an excess
            // of 85 and an offset of 1 - 85 = -84.
            var offsetOfBubbleMax = position  + editWidth;
            if (offsetOfBubbleMax > viewBoundsRect.width)
            {
                float excessWidth = offsetOfBubbleMax - viewBoundsRect.width;
                padding -= excessWidth;
            }
        }

        // Only x is changed; the bubble keeps its vertical offset.
        textBubble.anchoredPosition = new Vector2(padding, textBubble.anchoredPosition.y);
    }
}
