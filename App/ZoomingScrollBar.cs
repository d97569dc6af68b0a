/*
 * Drives a zoomable horizontal view from a scrollbar handle whose x anchors, between 0 and 1, mark
 * the visible range. Dragging the handle's body slides that range, and dragging its end handles
 * resizes it. Each change scales the content, sets the scroll position to match and then raises
 * OnTimeRangeChanged. Cursor positions are converted into fractions of the sliding area before any
 * anchor is moved.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZoomingScrollBar : MonoBehaviour
{
  [field: Header("Pointer Handlers")]
  [field: SerializeField]
  public PointerHandler HandlePointerHandler { get; private set; }
  
  [field: SerializeField]
  public PointerHandler MinHandlePointerHandler { get; private set; }
  
  [field: SerializeField]
  public PointerHandler MaxHandlePointerHandler { get; private set; }
  
  [field: Header("Rect Content")]
  [field: SerializeField]
  public RectTransform ResizeableContentRect { get; private set; }

  [field: SerializeField]
  public RectTransform SlidingArea { get; private set; }

  [field: Header("Scroll Rect")]
  [field: SerializeField]
  public ScrollRect ScrollRect { get; private set; }

  private RectTransform _handleRect;
  private float _previousOffset;
  
  public const float MinHandleSeparation = 0.03f;
  public float Min => _handleRect.anchorMin.x;
  public float Max => _handleRect.anchorMax.x;
  
  public event Action OnTimeRangeChanged = delegate { };

  private void Awake()
  {
    // The component's own RectTransform is the handle whose anchors are moved.
    _handleRect = GetComponent<RectTransform>();
    SetListeners();
  }

  private void SetListeners()
  {
    HandlePointerHandler.OnPointerDown += SetMouseDownOffset;
    HandlePointerHandler.OnDrag += SetHandleDragging;
    
    MinHandlePointerHandler.OnDrag += SetMinHandleDragging;
    MaxHandlePointerHandler.OnDrag += SetMaxHandleDragging;
  }

  private void SetMouseDownOffset(PointerEventData mouseEvent)
  {
    // Stores where the press landed, so each drag step moves the handle by the change since the
    // last event instead of snapping it to the cursor.
    _previousOffset = GetNormalizedViewPosition(mouseEvent.GetWorldPosition().x);
  }
  
  private void SetHandleDragging(PointerEventData mouseEvent)
  {
    var xOffsetNormalized = GetNormalizedViewPosition(mouseEvent.GetWorldPosition().x);
    var xOffset = xOffsetNormalized - _previousOffset;
    _previousOffset = xOffsetNormalized;
    
    var min = _handleRect.anchorMin.x;
    var max = _handleRect.anchorMax.x;
    // Clamps the move so the range stops flush at 0 or 1 without changing its width. Example: with
    // anchors 0.1 to 0.4 and an offset of -0.3, the offset becomes -0.1.
    if (min + xOffset < 0)
    {
      xOffset = 0 - _handleRect.anchorMin.x;
    }
    else if (max + xOffset > 1)
    {
      xOffset = 1 - _handleRect.anchorMax.x;
    }
    
    // When there is no movement, there is nothing to update and no event is raised.
    if (Mathf.Abs(xOffset) <= 0)
    {
      return;
    }
    
    _handleRect.anchorMin = new Vector2(min + xOffset, _handleRect.anchorMin.y);
    _handleRect.anchorMax = new Vector2(max + xOffset, _handleRect.anchorMax.y);

    UpdateScrollRect();
  }
  
  private void UpdateScrollRect()
  {
    var min = _handleRect.anchorMax.x - _handleRect.anchorMin.x;
    
    // The content width becomes the reciprocal of the visible fraction, so showing a quarter of
    // the range makes the content four times the viewport.
    ResizeableContentRect.anchorMax = new Vector2(1 / min, ResizeableContentRect.anchorMax.y);

    // the handle does not take the full width,
    // so the scroll position has to take into account
    // the remaining empty space

    if (min < 1)
    {
      // The free track is 1 minus the width, so the start divided by it gives the scroll fraction:
      // a start of 0.375 with a width of 0.25 gives 0.375 / 0.75 = 0.5. A full-width range has no
      // free track and scrolls to 0.
      ScrollRect.horizontalNormalizedPosition = _handleRect.anchorMin.x / (1 - min);
    }
    else
    {
      ScrollRect.horizontalNormalizedPosition = 0;
    }

    OnTimeRangeChanged();
  }

  private void SetMinHandleDragging(PointerEventData mouseEvent)
  {
    var pos = GetNormalizedViewPosition(mouseEvent.GetWorldPosition().x);

    // Rejects moves that would bring the ends closer than MinHandleSeparation. Example: with the
    // end at 0.5, a start of 0.48 is ignored and the handle stays where it was.
    if (pos + MinHandleSeparation > _handleRect.anchorMax.x)
    {
      return;
    }
    
    _handleRect.anchorMin = new Vector2(pos, _handleRect.anchorMin.y);
    UpdateScrollRect();
  }
  
  private void SetMaxHandleDragging(PointerEventData mouseEvent)
  {
    var pos = GetNormalizedViewPosition(mouseEvent.GetWorldPosition().x);
    // The same rule applies to the end: with the start at 0.2, any end below 0.23 is ignored.
    if (pos - MinHandleSeparation < _handleRect.anchorMin.x)
    {
      return;
    }
    
    _handleRect.anchorMax = new Vector2(pos, _handleRect.anchorMax.y);
    UpdateScrollRect();
  }
  
  /// <param name="pos">The <b>worldPosition</b> of the cursor</param>
  /// <returns>The <b>normalized</b> the horizontal position of the cursor in the sliding area</returns>
  private float GetNormalizedViewPosition(float pos)
  {
    var rect = SlidingArea.GetWorldRect();
    // Example: a sliding area starting at x 100 with width 400 maps a cursor at 300 to 0.5, and
    // points outside the area clamp to 0 or 1.
    return Mathf.Clamp01((pos - rect.x) / rect.width);
  }
}
