/*
 * Extends the Unity Button so that a click on an active, interactable button fires the usual
 * onClick listeners and then an extra event carrying the pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WinDocky
{
    public class AnyButton : Button
    {
        public event Action<PointerEventData> OnClick;

        public override void OnPointerClick(PointerEventData pointer)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            UISystemProfilerApi.AddMarker("Button.onClick", this);
            onClick?.Invoke();

            // Fired after onClick, so pointer-aware handlers run last.
            OnClick?.Invoke(pointer);
        }
    }
}
