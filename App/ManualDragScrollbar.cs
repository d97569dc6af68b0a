using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Solution for the issue that the OnValueChanged event is invoked only when the Scrollbar is released, instead of continuously while dragging it.
/// </summary>
[RequireComponent(typeof(Scrollbar))]
public class ManualDragScrollbar : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    private Scrollbar _scrollBar;

    public event Action<float> OnDragValueChanged = delegate { };
    
    private void Awake() => _scrollBar = GetComponent<Scrollbar>();
    public void OnBeginDrag(PointerEventData eventData) { OnDragValueChanged?.Invoke(_scrollBar.value); }
    public void OnDrag(PointerEventData eventData) { OnDragValueChanged?.Invoke(_scrollBar.value); }
    public void OnEndDrag(PointerEventData eventData) { OnDragValueChanged?.Invoke(_scrollBar.value); }
}
