/*
 * Publishes drag state for a component of type T. OnBeginDrag stores the item in the static
 * CurrentDraggingItem and raises OnDragStart. OnEndDrag clears it and raises OnDragEnd with the
 * pointer's screen position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class ReorderDragHandler<T> : MonoBehaviour, IDragHandler,
                                                             IBeginDragHandler,
                                                             IEndDragHandler where T : Component
{
  public static event Action<Vector3, PointerEventData, T> OnDragEnd = (a, b, c) => { };
  public static event Action<T> OnDragStart = (a) => { };
  public static T CurrentDraggingItem { get; private set; }

  private void OnValidate()
  {
    if (_item == null)
      _item = GetComponent<T>();
  }

  public void OnBeginDrag(PointerEventData eventData)
  {
    CurrentDraggingItem = _item;
    OnDragStart(_item);
  }

  /// <summary>
  /// Kept empty because Unity only delivers begin and end drag events to objects that implement
  /// IDragHandler.
  /// </summary>
  public void OnDrag(PointerEventData pointer) { }

  public void OnEndDrag(PointerEventData pointer)
  {
    // Cleared before OnDragEnd fires, so handlers already see that no item is dragging.
    CurrentDraggingItem = null;
    OnDragEnd(pointer.position, pointer, _item);
  }

  [SerializeField]
  private T _item;
}
