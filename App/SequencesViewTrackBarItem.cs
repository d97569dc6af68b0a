/*
 * A marker pinned to one point of its parent bar by its horizontal anchors, which raises click and
 * drag events for a listener to act on; nothing here moves the marker during a drag, so the
 * listener has to call SetAnchor itself. Drag positions are read in the parent's local space, so
 * the item must sit directly under the bar it measures against.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A keyframe marker on a track bar; drags report the total move since the drag began, as a
/// fraction of the bar's width.
/// </summary>
public class SequencesViewTrackBarItem : MonoBehaviour, ISequencesViewTrackBarItem,
    IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [field: SerializeField]
    public GameObject SelectedIndicator { get; private set; }

    public event Action OnClick = () => { };
    public event Action<float> OnBeginDragging = _ => { };
    public event Action<float> OnDragging = _ => { };
    public event Action<float> OnEndDragging = _ => { };

    public SequenceKeyframe SequenceKeyframe { get; private set; }

    private float _dragStartX;

    private RectTransform RectTransform => (RectTransform)transform;
    private RectTransform Bar => (RectTransform)transform.parent;

    public void Init(SequenceKeyframe sequenceKeyframe)
    {
        SequenceKeyframe = sequenceKeyframe;
        // Places the marker from the keyframe's ViewPos and starts it unselected, so a reused
        // prefab never shows a stale selection.
        SetAnchor(sequenceKeyframe.ViewPos);
        Deselect();
    }

    public void Select() => SelectedIndicator.SetActive(true);

    public void Deselect() => SelectedIndicator.SetActive(false);

    public void SetAnchor(float normalizedPos)
    {
        // Min and max share one x, pinning the marker to a point rather than a stretch of the bar;
        // 0.25 puts it a quarter of the way along, and the y anchors are kept as they were.
        RectTransform.anchorMin = new Vector2(normalizedPos, RectTransform.anchorMin.y);
        RectTransform.anchorMax = new Vector2(normalizedPos, RectTransform.anchorMax.y);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The dragging flag keeps the release at the end of a drag from also counting as a click.
        if (!eventData.dragging) OnClick();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The start is stored before the first report, so OnBeginDragging receives 0.
        _dragStartX = GetLocalX(eventData);
        OnBeginDragging(GetDrag(eventData));
    }

    public void OnDrag(PointerEventData eventData) => OnDragging(GetDrag(eventData));

    public void OnEndDrag(PointerEventData eventData) => OnEndDragging(GetDrag(eventData));

    /// <summary>
    /// Bar width 200, start x 30, pointer at x 80 gives (80 - 30) / 200 = 0.25; moving left gives a
    /// negative value.
    /// </summary>
    private float GetDrag(PointerEventData eventData) => (GetLocalX(eventData) - _dragStartX) / Bar.rect.width;

    private float GetLocalX(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Bar, eventData.position, eventData.pressEventCamera, out var local);
        return local.x;
    }
}
