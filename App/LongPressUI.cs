/*
 * Raises OnLongPress once when a pointer is held on this element for LongPressSeconds. Pointer
 * down records the first pointer and its time. Pointer up clears it only for that same pointer.
 * LateUpdate checks the elapsed time each frame. After the press fires, an optional Selectable is
 * disabled, and it is re-enabled once no pointer is tracked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LongPressUI : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [field: SerializeField] public Selectable InterceptInputFrom { get; private set; }
    public const double LongPressSeconds = 0.5;
    
    public event Action OnLongPress;

    private PointerEventData _pointer;
    private double _pointerDownTime;
    
    public static double CurrentTime => Time.timeAsDouble;
    
    void IPointerDownHandler.OnPointerDown(PointerEventData pointer)
    {
        // Extra pointers are ignored while one is already tracked.
        if (_pointer != null)
            return;

        _pointer = pointer;
        _pointerDownTime = CurrentTime;
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData pointer)
    {
        if (_pointer != pointer)
            return;

        _pointer = null;
    }

    protected virtual void LateUpdate()
    {
        if (_pointer == null)
        {
            if (InterceptInputFrom != null)
                InterceptInputFrom.enabled = true;

            return;
        }

        // Skips when there are no listeners, when the event is already used, or when the pointer
        // has not been held long enough. For example, a press down at 10.0 fires on the first
        // LateUpdate at or after 10.5.
        if (OnLongPress == null || _pointer.used || CurrentTime < _pointerDownTime + LongPressSeconds)
            return;

        _pointer.Use();
        // Infinity makes the time check fail for the rest of this press, so each press fires only
        // once.
        _pointerDownTime = double.PositiveInfinity;

        if (InterceptInputFrom != null)
            InterceptInputFrom.enabled = false;

        OnLongPress();
    }
}
