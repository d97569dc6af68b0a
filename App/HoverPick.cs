/*
 * Shows a marker over the viewport while the pointer hovers it, moving the marker each frame to
 * the pointer's horizontal position. Enter and exit events toggle the marker and record the event
 * camera, which Update then uses to project the mouse onto the viewport's plane.
 */
using UnityEngine;

public class HoverPick : MonoBehaviour
{
    [field: Header("Viewport")]
    [field: SerializeField] public RectTransform Viewport { get; private set; }
    [field: SerializeField] public HoverPointerHandler ViewportPointerHandler { get; private set; }

    [field: Header("Pick")]
    [field: SerializeField] public RectTransform Pick { get; private set; }

    private Camera _camera;

    protected virtual void Awake()
    {
        ViewportPointerHandler.OnPointerEnter += (pointer) => EnablePreviewPick(pointer, true);
        ViewportPointerHandler.OnPointerExit += (pointer) => EnablePreviewPick(pointer, false);
    }

    protected virtual void Update()
    {
        if (Pick.gameObject.activeSelf)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(Viewport, Input.mousePosition, _camera, out var worldPointInRectangle);
            SetPreviewPickPosition(worldPointInRectangle.x);
        }
    }

    private void EnablePreviewPick(UnityEngine.EventSystems.PointerEventData pointer, bool isOn)
    {
        _camera = pointer.enterEventCamera;
        Pick.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Sets both horizontal anchors to the pointer's clamped fraction of the viewport width.
    /// Example: a viewport at x 100 with width 400 and a pointer at 300 give 0.5, the middle.
    /// </summary>
    private void SetPreviewPickPosition(float mouseXWorldPosition)
    {
        var rect = Viewport.GetWorldRect();

        var normalisedHorizontalPointerPosition = Mathf.Clamp01((mouseXWorldPosition - rect.x) / rect.width);

        Pick.anchorMin = new Vector2(normalisedHorizontalPointerPosition, Pick.anchorMin.y);
        Pick.anchorMax = new Vector2(normalisedHorizontalPointerPosition, Pick.anchorMax.y);
    }
}
