/*
 * Re-raises the Unity EventSystem pointer enter, exit, down, up, click and drag callbacks as C#
 * events, so other code can subscribe to them without implementing the handler interfaces. Each
 * interface method invokes its matching event only when a subscriber is attached; with none, the
 * callback is dropped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the pointer events of its UI element on to whoever listens.
/// </summary>
public class PointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
{
    public event Action<PointerEventData> OnPointerEnter;
    public event Action<PointerEventData> OnPointerExit;
    public event Action<PointerEventData> OnPointerDown;
    public event Action<PointerEventData> OnPointerUp;
    public event Action<PointerEventData> OnPointerClick;
    public event Action<PointerEventData> OnDrag;

    /// <summary>
    /// Explicit interface implementation lets each event share its interface method's name, because
    /// a class cannot declare an event and a method with the same name.
    /// </summary>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => OnPointerEnter?.Invoke(eventData);
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => OnPointerExit?.Invoke(eventData);
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => OnPointerDown?.Invoke(eventData);
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => OnPointerUp?.Invoke(eventData);
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => OnPointerClick?.Invoke(eventData);
    void IDragHandler.OnDrag(PointerEventData eventData) => OnDrag?.Invoke(eventData);
}
