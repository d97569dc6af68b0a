using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tells listeners when the pointer enters or leaves its UI element.
/// </summary>
public class HoverPointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public event Action<PointerEventData> OnPointerEnter;
    public event Action<PointerEventData> OnPointerExit;

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => OnPointerEnter?.Invoke(eventData);
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => OnPointerExit?.Invoke(eventData);
}
