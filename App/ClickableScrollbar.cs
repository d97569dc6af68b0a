using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This fella is for basically making scrollbar clickable by notifying when the pointer is clicked on it.
/// You can do this by following: ((Image) listenOnHandle.targetGraphic).raycastTarget = false;
/// But this script will replace it to eliminate setupping extra component on inspector.
///
/// NOTE: There is an issue with this:
/// 1.Click on the scrollbar handle
/// 2.Continuously drag the handle still inside/on the scrollbar
/// 3.The OnClick is called (Called when you release the click)
///
/// I do not know what a proper answer is, but the ff can alleviate the issue:
/// 1.Drag the handle outside the scrollbar
/// 2.Then release (OnClick is called)
/// </summary>
public class ClickableScrollbar : Scrollbar, IPointerClickHandler
{
    /// <summary>
    /// Starts as an empty delegate so invoking needs no null check.
    /// </summary>
    public event Action<PointerEventData> OnClick = delegate { };

    public virtual void OnPointerClick(PointerEventData pointer)
    {
        OnClick(pointer);
    }
}
