/*
 * Declares a tooltip input panel shown at a mouse position. It has an editing flag and events for
 * cancel, refresh and new-version text.
 */
using UnityEngine;

public interface ITooltipUserInputPanel
{
    event System.Action OnCancelTooltip;
    event System.Action OnRefreshTooltip;
    event System.Action<IPersistentHoverTooltip, string> OnVersionTooltip;

    bool Editing { get; }
    void Hide();
    void Show(HoverTooltip hoverTooltip, Vector2 mousePos);
}
