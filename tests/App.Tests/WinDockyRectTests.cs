/*
 * Drives DraggableRect and ResizeableRect directly with pointer events on an overlay canvas. The
 * canvas holds an 800x600 bounds area centred on screen with a 200x100 panel at its centre.
 * Placeholder fill is off for the test, and the finally block restores it and destroys the canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;
using Xunit;

public class WinDockyRectTests
{
    [Fact]
    public void DragsAndResizesARectWithinItsBoundsAndMinimumSize()
    {
        // Saved so the finally block can put back whatever setting was in force.
        var placeholders = PlaceholderFill.Enabled;
        PlaceholderFill.Enabled = false;
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        try
        {
            // Components added while the canvas is inactive do not run Awake or OnEnable until the
            // canvas is activated below, after their serialized fields are set.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // An 800x600 area in the middle of the screen holding a 200x100 panel at its centre.
            var bounds = Serialized.Child(canvas, "Bounds");
            bounds.anchorMin = bounds.anchorMax = new Vector2(0.5f, 0.5f);
            bounds.sizeDelta = new Vector2(800, 600);
            var panel = Serialized.Child(bounds.gameObject, "Panel");
            // X runs 0.375 to 0.625 of 800, so 300 to 500. Y runs 250/600 to 350/600, so 250 to
            // 350. This centres a 200x100 panel in the bounds.
            panel.SetAnchorRect(new Rect(0.375f, 250f / 600, 0.25f, 100f / 600));

            var drag = Serialized.Child(panel.gameObject, "Header").gameObject.AddComponent<DraggableRect>();
            Serialized.Set(drag, "Move", panel);
            Serialized.Set(drag, "Bounds", bounds);
            Serialized.Set(drag, "ClampWithinBounds", true);
            var resize = Serialized.Child(panel.gameObject, "Border").gameObject.AddComponent<ResizeableRect>();
            Serialized.Set(resize, "Resize", panel);
            canvas.SetActive(true);

            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var pointer = new PointerEventData(null);

            // The right edge follows the pointer, and the width keeps to MinSize (50).
            float left = centre.x - 100, right = centre.x + 100;
            // A press 2 px inside the right edge picks the Right handle.
            pointer.position = new Vector2(right - 2, centre.y);
            resize.OnPointerDown(pointer);
            Assert.Equal(ResizeableRect.Handle.Right, resize.DraggingHandle);
            // The right edge moves to the pointer's x, not by the pointer's movement. Right minus
            // 52 leaves a width of 148.
            pointer.position = new Vector2(right - 52, centre.y);
            resize.OnDrag(pointer);
            Assert.Equal(148, panel.GetWorldRect().width, 3);
            // Far past the left edge, the width stops at 50 and the left edge stays put.
            pointer.position = new Vector2(left - 500, centre.y);
            resize.OnDrag(pointer);
            Assert.Equal(new Rect(left, centre.y - 50, 50, 100), panel.GetWorldRect());

            pointer.position = centre;
            // Dragging by (50, 20) moves the panel's min from (left, centre.y - 50) to (left + 50,
            // centre.y - 30).
            drag.OnPointerDown(pointer);
            pointer.position = centre + new Vector2(50, 20);
            drag.OnDrag(pointer);
            Assert.Equal(new Vector2(left + 50, centre.y - 30), panel.GetWorldRect().min);

            // Dragged far right, it stops at the right edge of its bounds.
            pointer.position = centre + new Vector2(1000, 0);
            // ClampWithinBounds stops the panel's right edge at the bounds' right edge, centre.x +
            // 400.
            drag.OnDrag(pointer);
            Assert.Equal(centre.x + 400, panel.GetWorldRect().xMax, 3);
        }
        finally
        {
            Object.DestroyImmediate(canvas);
            PlaceholderFill.Enabled = placeholders;
        }
    }
}
