/*
 * Resizes two panels when the divider is dragged. The pointer's x across the parent rect becomes a
 * fraction, which is split into preferred widths for the first left and the first right layout
 * element. The divider reports a horizontal resize cursor at any position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WinDocky;

public class ViewportDivider : MonoBehaviour, ICustomCursorZone
{
    private PointerHandler _pointerHandler;

    [field: Header("Parent Rect")]
    [field: SerializeField] public RectTransform ParentRect { get; private set; }

    [field: Header("Resizable Elements")]
    [field: SerializeField] public LayoutElement[] LeftElements { get; private set; }
    [field: SerializeField] public LayoutElement[] RightElements { get; private set; }

    private void Awake()
    {
        _pointerHandler = GetComponent<PointerHandler>();
        _pointerHandler.OnDrag += ResizeLabelContent;
    }

    private void ResizeLabelContent(PointerEventData mouseEvent)
    {
        var rect = ParentRect.GetWorldRect();
        // For example, a parent 400 wide starting at x 100 with the pointer at 200 gives p = 0.25,
        // so the left panel gets 100 and the right panel gets 300.
        var p = Mathf.Clamp01((mouseEvent.GetWorldPosition().x - rect.x) / rect.width);

        if (mouseEvent.delta.x > 0)
        {
            var w = ParentRect.rect.size.x * p;
            LeftElements[0].preferredWidth = w;
            RightElements[0].preferredWidth = ParentRect.rect.size.x - w;
        }
        else
        {
            var w = ParentRect.rect.size.x * (1 - p);
            RightElements[0].preferredWidth = w;
            LeftElements[0].preferredWidth = ParentRect.rect.size.x - w;
        }
    }

    public CursorData GetCursor(Vector2 screenPosition, CursorSet cursors)
    {
        return cursors.ResizeHorizontal;
    }
}
