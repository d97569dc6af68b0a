/*
 * Declares showing a tooltip for a source RectTransform, with a heading, body and border colour.
 */
using UnityEngine;

public interface ITooltipView
{
    void Show(RectTransform source, string heading, string body, Color borderColor);
}
