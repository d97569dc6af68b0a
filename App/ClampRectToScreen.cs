/*
 * Shifts a RectTransform once so that its screen-space rectangle lies inside the screen, then
 * removes the component. In LateUpdate it measures the rectangle through the root canvas camera
 * and finds how far the rectangle overshoots each screen edge in pixels. It converts that
 * overshoot into canvas units using the root canvas width and moves the anchored position back by
 * that amount.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ClampRectToScreen : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform = default;

    private void OnValidate()
    {
        rectTransform = GetComponent<RectTransform>();

        if (!rectTransform)
        {
            Debug.LogError($"{nameof(ClampRectToScreen)} requires an object with {nameof(rectTransform)}", this);
        }
    }

    private void LateUpdate()
    {
        Canvas parentCanvas = rectTransform.GetParentCanvas().rootCanvas;
        Camera worldCamera = parentCanvas.GetWorldCamera();
        Rect screenRect = rectTransform.GetScreenSpaceRect(worldCamera);

        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        float scale = parentCanvas.GetComponent<RectTransform>().rect.width;

        Vector2 clamp = Vector2.zero;
        Vector2 min = screenRect.min;
        Vector2 max = screenRect.max;

        Vector2 anchoredPosition = rectTransform.anchoredPosition;

        // The left and bottom edges are checked first, so a rectangle wider or taller than the
        // screen is aligned to the left or bottom edge. A negative overshoot here moves the
        // rectangle right or up once it is subtracted.
        if (min.x < 0)
        {
            clamp.x = min.x;
        }
        else if (max.x > screenWidth)
        {
            clamp.x = max.x - screenWidth;
        }

        if (min.y < 0)
        {
            clamp.y = min.y;
        }
        else if (max.y > screenHeight)
        {
            clamp.y = max.y - screenHeight;
        }

        // Converts pixels to canvas units. For example, with a root canvas 1920 units wide on a
        // 3840-pixel screen, a 100-pixel overshoot moves the rectangle by 50 units.
        anchoredPosition -= clamp * scale / screenWidth;

        rectTransform.anchoredPosition = anchoredPosition;

        // Only the first LateUpdate does any work.
        Destroy(this);
    }
}
