/*
 * Lets the user create a task by dragging across a horizontal track while task editing is on. The
 * object shows itself only while TaskTimelineSettings.IsEditingTasks is true. Hovering moves a
 * thin preview bar and a date label with the pointer, pressing fixes one edge, and dragging
 * stretches the bar between two positions. Releasing turns both ends into dates across the
 * TimeSpanView range and passes them to TaskCreationController.CreateTask. Every pointer position
 * goes through GetNormalizedPos, so all anchors and dates work in the 0 to 1 range of the track's
 * own rectangle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using UnityEngine.UI;
using TMPro;

public class TaskCreationTrack : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    [field: Header("Text")]
    [field: SerializeField] public TMP_Text Label { get; private set; }

    [field: Header("Panel Rect Transform")]
    [field: SerializeField] public RectTransform EditVisualRect { get; private set; }

    [Inject] public readonly ITaskTimeline TaskTimeline;
    [Inject] public readonly ITaskTimelineSettings TaskTimelineSettings;
    [Inject] public readonly ITimeSpanView TimeSpanView;
    [Inject] public readonly ITaskCreationController TaskCreationController;

    private RectTransform _rectTransform;

    /// <summary>
    /// _pointerEntered and _isDragging together decide when the preview hides: leaving during a
    /// drag keeps it until release, and release hides it only if the pointer has already left.
    /// </summary>
    private bool _pointerEntered;
    private bool _isDragging;
    /// <summary>
    /// Taken from the enter event and reused by Update to map the mouse position into the track
    /// rectangle.
    /// </summary>
    private Camera _camera;

    private float _downPosX;
    private float _dragPosX;

    private const string DateDMYHM = "ddd dd MMM yy H:mm";

    protected virtual void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Subscribed in Awake rather than OnEnable, so the handler stays attached after SetActive
        // deactivates this object and can turn it back on; OnDestroy removes it.
        TaskTimelineSettings.IsEditingTasks.OnValueChanged += SetActive;
        EditVisualRect.gameObject.SetActive(false);
        SetActive();
    }

    protected virtual void OnDestroy()
    {
        TaskTimelineSettings.IsEditingTasks.OnValueChanged -= SetActive;
    }

    private void SetActive()
    {
        gameObject.SetActive(TaskTimelineSettings.IsEditingTasks.Value);
    }

    // These functions will implement what happens when the mouse interacts with the UI
    public void OnPointerEnter(PointerEventData data)
    {
        _pointerEntered = true;
        _camera = data.enterEventCamera;
        EditVisualRect.gameObject.SetActive(true);
    }

    // These functions will implement what happens when the mouse interacts with the UI
    public void OnPointerExit(PointerEventData data)
    {
        _pointerEntered = false;
        if (!_isDragging)
        {
            EditVisualRect.gameObject.SetActive(false);
        }
    }

    // pointer hover highlight effect
    private void Update()
    {
        // The preview follows the mouse only while it is shown and no drag is running; during a
        // drag the bar is set by OnDrag.
        if (EditVisualRect.gameObject.activeSelf && !_isDragging)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, Input.mousePosition, _camera, out var worldPos);
            SetPreviewPickPosition(worldPos.x);
        }
    }

    private void SetPreviewPickPosition(float mouseXWorldPosition)
    {
        var normalizedPos = GetNormalizedPos(mouseXWorldPosition);
        // Half-width of the preview bar in normalized units, 1.5 rect units on each side: a
        // 300-wide track gives 0.005, so a pointer at 0.5 anchors the bar from 0.495 to 0.505.
        var barWidth = 1f / _rectTransform.rect.width * 1.5f;
        var time = DateTimePeriod.Lerp(TimeSpanView.StartDateTime, TimeSpanView.FinishDateTime, normalizedPos);
        Label.text = time.ToString(DateDMYHM);
        EditVisualRect.anchorMin = new Vector2(normalizedPos - barWidth, EditVisualRect.anchorMin.y);
        EditVisualRect.anchorMax = new Vector2(normalizedPos + barWidth, EditVisualRect.anchorMax.y);
    }

    // creating new task related UI functions:
    // first stage is setting new task start and end datetime
    public void OnPointerDown(PointerEventData data)
    {
        _isDragging = true;

        var worldPos = data.GetWorldPosition();
        _downPosX = GetNormalizedPos(worldPos.x);

        // Only the left anchor moves here; the right anchor keeps its preview value until OnDrag
        // sets both.
        EditVisualRect.anchorMin = new Vector2(_downPosX, EditVisualRect.anchorMin.y);
    }

    public void OnDrag(PointerEventData data)
    {
        var worldPos = data.GetWorldPosition();
        _dragPosX = GetNormalizedPos(worldPos.x);

        GetMinMaxAndDates(out var min, out var max, out var startDate, out var finishDate);
        Label.text = startDate.ToString(DateDMYHM) + " - " + finishDate.ToString(DateDMYHM);

        EditVisualRect.anchorMin = new Vector2(min, EditVisualRect.anchorMin.y);
        EditVisualRect.anchorMax = new Vector2(max, EditVisualRect.anchorMax.y);
    }

    public void OnPointerUp(PointerEventData data)
    {
        _isDragging = false;

        var worldPoint = data.GetWorldPosition();
        // Recomputed from the release point so a press and release without any drag still has an
        // end; releasing where pressed gives equal start and finish dates.
        _dragPosX = GetNormalizedPos(worldPoint.x);

        GetMinMaxAndDates(out _, out _, out var startDate, out var finishDate);

        // second stage is creating the new task
        TaskCreationController.CreateTask(startDate, finishDate);

        // disable track after drag, if mouse is not hovering
        if (!_pointerEntered)
        {
            EditVisualRect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Determine the normalized range of the task panel, and the corresponding start and end times
    /// </summary>
    private void GetMinMaxAndDates(out float min, out float max, out DateTime startDate, out DateTime finishDate)
    {
        // Ordering the two positions allows dragging leftwards: down at 0.7 and drag at 0.2 give
        // min 0.2 and max 0.7, and the start date always comes from the smaller one.
        min = Mathf.Min(_downPosX, _dragPosX);
        max = Mathf.Max(_downPosX, _dragPosX);
        startDate = DateTimePeriod.Lerp(TimeSpanView.StartDateTime, TimeSpanView.FinishDateTime, min);
        finishDate = DateTimePeriod.Lerp(TimeSpanView.StartDateTime, TimeSpanView.FinishDateTime, max);
    }

    /// <summary>
    /// Transform world pos to normalized pos for horizontal line
    /// </summary>
    private float GetNormalizedPos(float worldPosX)
    {
        var rect = _rectTransform.GetWorldRect();
        // Example: a world rect starting at x 100 with width 400 maps x 300 to 0.5, and points
        // outside the rect clamp to 0 or 1.
        return Mathf.Clamp01((worldPosX - rect.x) / rect.width);
    }
}
