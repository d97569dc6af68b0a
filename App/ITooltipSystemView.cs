/*
 * Declares tracking and untracking hover tooltips at a mouse position, plus cancel and panel
 * refresh.
 */
using UnityEngine;

public interface ITooltipSystemView
{
    void CancelTooltip();
    void RefreshTooltipPanel();
    void TrackTooltip(HoverTooltip hoverTooltip, Vector2 mousePos);
    void UntrackTooltip(HoverTooltip hoverTooltip);
}
