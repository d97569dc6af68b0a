/*
 * Declares show and hide calls, a visibility flag, and events for show, hide and hide-once.
 */
using System;
using UnityEngine;

public interface IPopupView
{
    event Action OnShow;
    event Action OnHide;
    event Action OnHideOnce;

    void Show();
    void Hide();

    bool IsVisible { get; }
}
