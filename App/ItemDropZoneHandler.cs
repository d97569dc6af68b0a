/*
 * Shows an indicator bar while a dragged item hovers over a drop zone that belongs to a different
 * item. On drop, it raises a static event with the dragged item, this zone's item and whether this
 * is the top zone. The dragged item comes from the subclass's CurrentDraggingItem.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ItemDropZoneHandler<T> : MonoBehaviour, IDropHandler,
                                                              IPointerEnterHandler,
                                                              IPointerExitHandler where T : Component
{
  /// <summary>
  /// Setting false stops the graphic receiving raycasts and, through &amp;=, also hides the
  /// indicator. Setting true leaves the indicator as it is.
  /// </summary>
  public bool IsEnabled { get { return _graphic.raycastTarget; } set { _graphic.raycastTarget = value; IsShowingIndicator &= value; } }

  private bool IsShowingIndicator
  {
    get
    {
      return _dropzoneIndicatorBar.gameObject.activeSelf;
    }
    set
    {
      _dropzoneIndicatorBar.gameObject.SetActive(value);
    }
  }

  protected abstract T CurrentDraggingItem { get; }

  private void OnValidate()
  {
    if (_graphic == null)
      _graphic = GetComponent<Graphic>();
    if (_item == null)
      _item = GetComponentInParent<T>();
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    // Hovering over the zone of the item that is being dragged shows nothing.
    IsShowingIndicator = CurrentDraggingItem != null &&
                         CurrentDraggingItem != _item;
  }

  // Drag is not enabled at complete end so OnPointerExit can be ignored when dragging
  // Didn't program for out of window case
  public void OnDrop(PointerEventData eventData)
  {
    OnItemDropped(CurrentDraggingItem, _item, _isTopDropZone);
    IsShowingIndicator = false;
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    IsShowingIndicator = false;
  }

  [SerializeField]
  private Image _dropzoneIndicatorBar;

  [SerializeField]
  private bool _isTopDropZone;

  [SerializeField]
  private T _item;

  [SerializeField]
  private Graphic _graphic;

  /// <summary>
  /// The event is static, so every zone with the same T shares one event. The empty initial handler
  /// lets it be invoked with no subscribers.
  /// </summary>
  public static event Action<T, T, bool> OnItemDropped = (a, b, c) => { };
}
