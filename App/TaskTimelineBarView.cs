/*
 * Feeds one timeline row of task bars to MaskableGraphic and turns pointer input on the row into
 * clicks, hover popups, bar moves and sub-task creation. SetItem stores the row, the visible time
 * period and the mode flags, then rebuilds the bars. Pointer positions are mapped to 0..1 across
 * the row's width. Hit tests, grab handles and drag edits all work in that normalized space, and
 * positions become times through the period only for labels and callbacks. A press records the
 * anchor position and the selected bar, drags edit that bar's TaskRange in place, and release
 * reports the result through the bar's callbacks.
 */
using System;
using System.Collections;
using Esri.HPFramework;
using UnityEngine;
using UnityEngine.EventSystems;

public class TaskTimelineBarView : RecyclingListViewItem, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [field: Header("Maskable Graphic")]
    [field: SerializeField]
    public TimelineBarMaskableGraphic MaskableGraphic { get; private set; }

    [field: Header("Edit Task")]
    [field: SerializeField]
    public RectTransform EditTaskVisualRect { get; private set; }
    [field: SerializeField]
    public TMPro.TMP_Text EditTaskDateLabel { get; private set; }

    // Constants
    private const float PixelHandleTolerance = 10f;
    /// <summary>
    /// Custom .NET date format for the edit and preview labels: weekday, day, month, two-digit year
    /// and 24-hour time.
    /// </summary>
    private const string DateDMYHM = "ddd dd MMM yy H:mm";

    // Fields
    private bool _isCreatingSubtaskMode;
    private bool _isTrimmingTasks;
    private bool _isEditMode;
    private bool _pointerEntered;
    /// <summary>
    /// True from any press until release; both hover coroutines stop while it is set.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// Set by OnDrag and cleared on press; lets OnPointerClick ignore the click that ends an edit
    /// drag, and lets OnPointerUp skip reporting a move when a bar was only pressed.
    /// </summary>
    private bool _didDrag;
    private DateTimePeriod _projectTimeBounds;
    private TaskTimelineRow _taskRowBarData;
    private TaskTimelineBar _selectedBar;

    /// <summary>
    /// Normalized x of the press; in a middle drag it is moved to the latest pointer x after each
    /// step, so it holds the previous event's position.
    /// </summary>
    private double _previousNormalizedPos;
    /// <summary>
    /// Normalized x of the far end of a sub-task creation drag; the press position is the other
    /// end.
    /// </summary>
    private double _taskCreateDragPosX;
    private BarGrabType _currentGrabType;

    /// <summary>
    /// Camera from the last pointer enter, needed to turn Input.mousePosition into a world point in
    /// the hover coroutines.
    /// </summary>
    private Camera _camera;


    private void Start()
    {
        // The edit marker starts hidden and is shown only by a press on a bar or by the sub-task
        // hover preview.
        EditTaskVisualRect.gameObject.SetActive(false);
    }
    
    public void SetItem(TaskTimelineRow taskRowBarData, DateTimePeriod projectTimeBounds, bool isTrimmingTasks, bool isEditMode, bool isCreatingSubtaskMode)
    {
        _taskRowBarData = taskRowBarData;
        _projectTimeBounds = projectTimeBounds;

        _isTrimmingTasks = isTrimmingTasks;
        _isEditMode = isEditMode;
        _isCreatingSubtaskMode = isCreatingSubtaskMode;

        // Edge handles are drawn only while editing existing bars, not while drawing new
        // sub-tasks.
        SetBars(_isEditMode && !_isCreatingSubtaskMode);
    }

    private void SetBars(bool isEditing)
    {
        // The graphic is rebuilt from scratch on every call, so Begin, the AddBar calls and End
        // must stay in this order; drags call this on each step to redraw the edited TaskRange.
        MaskableGraphic.BeginAddBars(isEditing, PixelHandleTolerance);

        foreach (var timelineBarData in _taskRowBarData.Bars)
        {
            MaskableGraphic.AddBar(new TimelineBarMaskableGraphic.Bar(timelineBarData));
        }

        MaskableGraphic.EndAddBars();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click that ends an edit drag is consumed here, so releasing a moved bar does not also
        // click it.
        if (_isEditMode && _didDrag)
        {
            _didDrag = false;
            return;
        }

        var normalizedPos = GetNormalizedPos(eventData.GetWorldPosition().x);

        if (eventData.button != PointerEventData.InputButton.Left || !DidSelectBar(normalizedPos, out var timelineBarData))
        {
            return;
        }

        // Only the second click of a quick pair arrives with clickCount 2; the first has already
        // gone through the OnClicked branch.
        if (eventData.clickCount == 2)
        {
            timelineBarData.OnDoubleClicked();
        }
        else
        {
            timelineBarData.OnClicked();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The anchor and flags are reset for every press, whichever button, so any press also
        // pauses hover tracking.
        _previousNormalizedPos = GetNormalizedPos(eventData.GetWorldPosition().x);
        _isDragging = true;
        _didDrag = false;

        // Editing starts only for a left press in edit mode on a bar; outside sub-task mode the
        // bar must also be editable.
        if (eventData.button != PointerEventData.InputButton.Left
            || !_isEditMode
            || !DidSelectBar(_previousNormalizedPos, out var timelineBarData)
            || (!_isCreatingSubtaskMode && !timelineBarData.IsEditable)) 
        {
            return;
        }

        HandlePointerDownOnEditMode(timelineBarData);
    }

    private void HandlePointerDownOnEditMode(TaskTimelineBar bar)
    {
        _selectedBar = bar;
        EditTaskVisualRect.gameObject.SetActive(true);

        // In sub-task mode the grab type keeps its old value, since creation works from the drag
        // range instead.
        if (!_isCreatingSubtaskMode)
            _currentGrabType = GetGrabType();

        UpdateDateLabel(_selectedBar.TaskRange);
        // Starts the marker as a zero-width range at the press point.
        UpdateVisualRectAnchor(new Range<double>(_previousNormalizedPos, _previousNormalizedPos));
    }

    public void OnBeginDrag(PointerEventData pointer)
    {
        // Begin and end drag are passed on unchanged to the handler that
        // TryGetFallbackEventHandler returns for this transform, if any.
        pointer.TryGetFallbackEventHandler<IBeginDragHandler>(transform)?.OnBeginDrag(pointer);
    }

    public void OnEndDrag(PointerEventData pointer)
    {
        pointer.TryGetFallbackEventHandler<IEndDragHandler>(transform)?.OnEndDrag(pointer);
    }

    public void OnDrag(PointerEventData pointer)
    {
        _didDrag = true;

        // Only a left drag that began on a selectable bar in edit mode edits anything; every drag
        // is still forwarded to the fallback handler below.
        if (pointer.button == PointerEventData.InputButton.Left
            && _isEditMode
            && _selectedBar != null)
        {
            if (!_isCreatingSubtaskMode)
            {
                HandleMovingTasks(pointer);
            }
            else if (_isCreatingSubtaskMode)
            {
                HandleCreatingTasks(pointer);
            }
        }

        pointer.TryGetFallbackEventHandler<IDragHandler>(transform)?.OnDrag(pointer);
    }



    public void OnPointerUp(PointerEventData eventData)
    {
        _isDragging = false;
        EditTaskVisualRect.gameObject.SetActive(false);
        if (_selectedBar == null)
        {
            return;
        }

        // A press with no drag on an existing bar reports nothing, while in sub-task mode every
        // release with a selected bar reports a range.
        if (!_isCreatingSubtaskMode && _didDrag)
        {
            HandleMovingTaskComplete();
        }
        else if (_isCreatingSubtaskMode)
        {
            HandleCreatingTaskComplete(eventData);
        }

        // Clearing the selection ends the edit, so later drags are ignored until the next valid
        // press.
        _selectedBar = null;
    }

    private void HandleMovingTaskComplete()
    {
        // TaskRange is normalized across the project period; Lerp maps its ends back to times in
        // that period.
        var newMinTime = _projectTimeBounds.Lerp(_selectedBar.TaskRange.min);
        var newMaxTime = _projectTimeBounds.Lerp(_selectedBar.TaskRange.max);

        // The trim flag is raised only when trimming is on and an edge, not the middle, was
        // dragged.
        _selectedBar?.OnTaskMoved?.Invoke(newMinTime, newMaxTime, _isTrimmingTasks && (_currentGrabType != BarGrabType.Middle));
        EditTaskDateLabel.text = "";
    }

    private void HandleCreatingTaskComplete(PointerEventData eventData)
    {
        // The release point becomes the far end of the new range, even if the last drag event did
        // not reach it.
        _taskCreateDragPosX = GetNormalizedPos(eventData.GetWorldPosition().x);
        var range = GetDragRange();

        var newMinTime = _projectTimeBounds.Lerp(range.min);
        var newMaxTime = _projectTimeBounds.Lerp(range.max);

        _selectedBar?.OnSubTaskCreated?.Invoke(newMinTime, newMaxTime);

        // The edit hover coroutine stopped when the press set _isDragging; it is restarted if the
        // pointer is still over the row, so the preview marker comes back.
        if (_pointerEntered)
        {
            StartCoroutine(UpdateHoverElementEditMode());
        }
    }

    private void HandleMovingTasks(PointerEventData eventData)
    {
        // The grab type was set at press time by GetGrabType; any other value edits nothing but
        // still redraws.
        switch (_currentGrabType)
        {
            case BarGrabType.Min:
                HandleDragMin(eventData);
                break;
            case BarGrabType.Middle:
                HandleDragMiddle(eventData);
                break;
            case BarGrabType.Max:
                HandleDragMax(eventData);
                break;
        }

        UpdateMaskableGraphicAndDateLabel(eventData);

        eventData.Use();
    }

    private void UpdateMaskableGraphicAndDateLabel(PointerEventData eventData)
    {
        // The marker follows the pointer as a zero-width range while the label shows the bar's
        // edited range.
        var normalizedPos = GetNormalizedPos(eventData.GetWorldPosition().x);

        SetBars(true);
        UpdateDateLabel(_selectedBar.TaskRange);
        UpdateVisualRectAnchor(new Range<double>(normalizedPos, normalizedPos));
    }

    private void HandleDragMin(PointerEventData eventData)
    {
        // The left edge stays between the bar's outer bound and either the trimming limit or its
        // own right edge, e.g. bound 0.1, right edge 0.6 and pointer 0.8 give 0.6, so without
        // trimming the range cannot invert.
        var updatedPos = MathUtilities.Clamp(GetNormalizedPos(eventData.GetWorldPosition().x), _selectedBar.NormalizedBounds.min, _isTrimmingTasks ? _selectedBar.NormalizedTrimmingBounds.min : _selectedBar.TaskRange.max);
        _selectedBar.TaskRange.min = updatedPos;
    }

    private void HandleDragMiddle(PointerEventData eventData)
    {
        var updatedPos = GetNormalizedPos(eventData.GetWorldPosition().x);
        // Moves by the change since the previous event, e.g. previous 0.40 and now 0.45 give diffX
        // -0.05, which shifts 0.20..0.30 to 0.25..0.35.
        var diffX = _previousNormalizedPos - updatedPos;

        _previousNormalizedPos = updatedPos;
        var updatedRange = _selectedBar.TaskRange;
        updatedRange.min -= diffX;
        updatedRange.max -= diffX;

        // Range.Clamp against NormalizedBounds keeps the shifted range inside the bar's allowed
        // area.
        updatedRange = updatedRange.Clamp(_selectedBar.NormalizedBounds);
        _selectedBar.TaskRange = updatedRange;
    }

    private void HandleDragMax(PointerEventData eventData)
    {
        // Mirror of HandleDragMin: the right edge stays between the trimming limit or the left
        // edge and the outer bound.
        var updatedPos = MathUtilities.Clamp(GetNormalizedPos(eventData.GetWorldPosition().x), _isTrimmingTasks ? _selectedBar.NormalizedTrimmingBounds.max : _selectedBar.TaskRange.min, _selectedBar.NormalizedBounds.max);
        _selectedBar.TaskRange.max = updatedPos;
    }

    private void HandleCreatingTasks(PointerEventData eventData)
    {
        // Only the far end changes; the press position stays as the anchor.
        _taskCreateDragPosX = GetNormalizedPos(eventData.GetWorldPosition().x);
        HandleDragCreationAndUpdate();
        eventData.Use();
    }

    private void HandleDragCreationAndUpdate()
    {
        var range = GetDragRange();
        UpdateDateLabel(range);
        UpdateVisualRectAnchor(range);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _pointerEntered = true;
        // Stored for the coroutines, which read Input.mousePosition rather than event data.
        _camera = eventData.enterEventCamera;

        // Sub-task mode shows the pick preview and browsing mode the delayed popups; editing
        // existing bars starts neither.
        if (_isEditMode && _isCreatingSubtaskMode)
        {
            StartCoroutine(UpdateHoverElementEditMode());
            return;
        }

        if (!_isEditMode)
        {
            StartCoroutine(UpdateHoverElementNonEditMode());
        }
    }

    private IEnumerator UpdateHoverElementEditMode()
    {
        // Runs once per frame until a press starts or the pointer leaves.
        while (!_isDragging && _pointerEntered)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(RectTransform, Input.mousePosition, _camera, out var worldPoint);
            var normalizedPos = GetNormalizedPos(worldPoint.x);

            if (DidSelectBar(normalizedPos, out var _))
            {
                EditTaskVisualRect.gameObject.SetActive(true);
                SetPreviewPickPosition(normalizedPos);
            }
            else
            {
                EditTaskVisualRect.gameObject.SetActive(false);
            }

            yield return null;
        }
    }

    private IEnumerator UpdateHoverElementNonEditMode()
    {
        // A bar's popup opens after the pointer has rested on it for hoverDelay seconds, about 60
        // frames at 60 frames per second; moving to another bar closes the old popup and restarts
        // the timer.
        TaskTimelineBar lastHoveredBar = null;
        float hoverTime = 0f;
        bool popupShown = false;
        float hoverDelay = 1f;
        while (!_isDragging && _pointerEntered)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(RectTransform, Input.mousePosition, _camera, out var worldPoint);  
            var normalizedPos = GetNormalizedPos(worldPoint.x);

            if (DidSelectBar(normalizedPos, out var bar))
            {
                if (lastHoveredBar != bar)
                {
                    lastHoveredBar?.OnShowPopup(RectTransform, false);
                    hoverTime = 0f;
                    popupShown = false;
                    lastHoveredBar = bar;
                }

                hoverTime += Time.deltaTime;

                if (!popupShown && hoverTime >= hoverDelay)
                {
                    bar.OnShowPopup(RectTransform, true);
                    popupShown = true;
                }
            }
            else if (lastHoveredBar != null)
            {
                lastHoveredBar.OnShowPopup(RectTransform, false);
                lastHoveredBar = null;
            }

            yield return null;
        }

        // Closes any open popup when a press or exit ends tracking.
        lastHoveredBar?.OnShowPopup(RectTransform, false);
    }

    private void SetPreviewPickPosition(float normalizedPos)
    {
        // Half-width of the preview marker: 1.5 pixels as a fraction of the row width, e.g. 0.003
        // for a 500 px row.
        var tolerance = (1 / RectTransform.rect.width) * 1.5f;
        var lerpedTime = _projectTimeBounds.Lerp(normalizedPos);

        EditTaskDateLabel.text = lerpedTime.ToString(DateDMYHM) ?? "";
        UpdateVisualRectAnchor(new Range<double>(normalizedPos - tolerance, normalizedPos + tolerance));
    }

    public void OnPointerExit(PointerEventData data)
    {
        // Ends the hover coroutines on their next frame.
        _pointerEntered = false;

        // During a drag the marker stays visible outside the row, and OnPointerUp hides it.
        if (!_isDragging)
        {
            EditTaskVisualRect.gameObject.SetActive(false);
        }
    }

    private bool DidSelectBar(double normalizedPos, out TaskTimelineBar barGraphic)
    {
        barGraphic = null;

        // One pixel in normalized units.
        var tolerance = 1 / RectTransform.rect.width;

        // Only when editing existing bars is each bar widened by the handle tolerance, so a press
        // just outside an edge still hits it; the first bar in the row's order that contains the
        // position wins.
        var withEditModeTolerance = (_isEditMode && !_isCreatingSubtaskMode) ? PixelHandleTolerance * tolerance : 0;

        foreach (var barData in _taskRowBarData.Bars)
        {
            var min = barData.TaskRange.min;
            var max = barData.TaskRange.max;
            if ((min - withEditModeTolerance <= normalizedPos && max + withEditModeTolerance >= normalizedPos) ||
                (min <= normalizedPos && max >= normalizedPos))
            {
                barGraphic = barData;
                return true;
            }
        }

        return false;
    }

    private BarGrabType GetGrabType()
    {
        var tolerance = 1 / RectTransform.rect.width;
        var pixelTolerance = tolerance * PixelHandleTolerance;
        // Min needs the press at or left of the left edge within the tolerance, and Max at or
        // right of the right edge; e.g. with a 1000 px row (tolerance 0.01) and min 0.30, 0.295
        // gives Min but 0.305 gives Middle.
        if (_previousNormalizedPos <= _selectedBar.TaskRange.min && Math.Abs(_previousNormalizedPos - _selectedBar.TaskRange.min) <= pixelTolerance)
        {
            return BarGrabType.Min;
        }

        if (_previousNormalizedPos >= _selectedBar.TaskRange.max && Math.Abs(_previousNormalizedPos - _selectedBar.TaskRange.max) <= pixelTolerance)
        {
            return BarGrabType.Max;
        }

        return BarGrabType.Middle;
    }

    private void UpdateDateLabel(Range<double> range)
    {
        var minDateTime = _projectTimeBounds.Lerp(range.min);
        var maxDateTime = _projectTimeBounds.Lerp(range.max);

        EditTaskDateLabel.text = minDateTime.ToString(DateDMYHM) + " - " + maxDateTime.ToString(DateDMYHM);
    }

    private Range<double> GetDragRange()
    {
        // The anchor and the current end are ordered, e.g. press 0.6 and pointer 0.4 give
        // 0.4..0.6, then passed to the bar's TaskRange.Minimise.
        var updatedRange = new Range<double>(Math.Min(_previousNormalizedPos, _taskCreateDragPosX), Math.Max(_previousNormalizedPos, _taskCreateDragPosX));
        return _selectedBar.TaskRange.Minimise(updatedRange);
    }

    private void UpdateVisualRectAnchor(Range<double> range)
    {
        // Only the x anchors change; the vertical anchoring is kept.
        EditTaskVisualRect.anchorMin = new Vector2((float)range.min, EditTaskVisualRect.anchorMin.y);
        EditTaskVisualRect.anchorMax = new Vector2((float)range.max, EditTaskVisualRect.anchorMax.y);
    }

    private float GetNormalizedPos(float worldPosX)
    {
        var worldRect = RectTransform.GetWorldRect();
        // Position relative to the row's world rect, clamped to 0..1, e.g. x 150 on a rect at 100
        // with width 200 gives 0.25, and x 400 gives 1.
        var normalizedPos = Mathf.Clamp01((worldPosX - worldRect.x) / worldRect.width);

        return normalizedPos;
    }
}
