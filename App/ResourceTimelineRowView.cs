/*
 * Renders one resource row as bars with an optional keyframe preview marker, and maps pointer
 * positions along the row to the bar beneath them. SetItem stores the row, rebuilds the bar
 * graphic and places the marker. Hovering runs a per-frame loop that opens a bar's popup after one
 * second, and clicks forward single or double clicks to the bar under the pointer. Positions are
 * normalized to 0..1 across the row's world rect and compared with each bar's Area.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ResourceTimelineRowView : RecyclingListViewItem, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private bool _showKeyframes;
    private bool _pointerEntered;

    private Camera _camera;

    [field: Header("Resource Graphics")]
    [field: SerializeField] public TimelineBarMaskableGraphic MaskableGraphic { get; private set; }

    [field: Header("Keyframes")]
    [field: SerializeField] public ResourceKeyframeView ResourceKeyframeView { get; private set; }

    [field: SerializeField] public ResourceKeyframePreviewView ResourceKeyframePreview { get; private set; }

    public ResourceTimelineRow Row { get; private set; }

    Feature Feature => Features.ResourceTimeline;

    [Inject] public IResourceKeyframeSelection Selection { get; private set; }

    /// <summary>
    /// The keyframe view asks this row for each keyframe's colour, selection and drag state.
    /// </summary>
    protected virtual void Awake() => ResourceKeyframeView.GetKeyframeState += GetKeyframeState;

    public void SetItem(ResourceTimelineRow row, bool showKeyframes, double previewPosition)
    {
        Row = row;
        _showKeyframes = showKeyframes;

        // Every bar of the row is added between the Begin and End calls.
        MaskableGraphic.BeginAddBars();

        foreach (ResourceTimelineBar rBar in row.Bars)
            MaskableGraphic.AddBar(new TimelineBarMaskableGraphic.Bar(rBar));

        MaskableGraphic.EndAddBars();

        UpdatePreviewDiamond(previewPosition);
    }

    private KeyFrameState GetKeyframeState(DateTime dateTime)
    {
        bool isSelected = Selection.Contains(ResourceKeyframeView.Assignment, ResourceKeyframeItemType.Keyframe, dateTime);

        return new KeyFrameState()
        {
            Color = ResourceKeyframeView.KeyframeColors.GetColor(isSelected),
            IsSelected = isSelected,
            CanDrag = true
        };
    }

    public void UpdatePreviewDiamond(double previewPosition)
    {
        // Below Full level the marker is left in whatever state it already had.
        if (Feature.Level < FeatureLevel.Full)
            return;

        // The marker is shown only when keyframes are on and the position hits a bar whose IsMob
        // is false. TryGetBar prefers such a bar, so IsMob is true here only if every bar at that
        // point has it.
        bool isShownFor = _showKeyframes
            && TryGetBar(previewPosition, out var bar)
            && !bar.IsMob;

        ResourceKeyframePreview.Set(isShownFor, previewPosition);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _pointerEntered = true;
        _camera = eventData.enterEventCamera;
        StartCoroutine(UpdateHoverElementNonEditMode());
    }

    private IEnumerator UpdateHoverElementNonEditMode()
    {
        ResourceTimelineBar lastHoveredBar = null;

        float hoverTime = 0f;
        bool popupShown = false;
        // For example, at 60 fps the popup opens about 60 frames after the pointer settles on one
        // bar.
        float hoverDelay = 1f;

        while (_pointerEntered)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                RectTransform, Input.mousePosition, _camera, out Vector3 worldPos);

            float normalizedPos = GetNormalizedPos(worldPos.x);

            if (TryGetBar(normalizedPos, out var hoveredBar))
            {
                // Moving to a different bar hides the previous popup and restarts the one-second
                // timer.
                if (lastHoveredBar != hoveredBar)
                {
                    lastHoveredBar?.OnShowPopup.Invoke(RectTransform, false);
                    hoverTime = 0f;
                    popupShown = false;
                    lastHoveredBar = hoveredBar;
                }

                hoverTime += Time.deltaTime;

                if (!popupShown && hoverTime >= hoverDelay)
                {
                    hoveredBar.OnShowPopup.Invoke(RectTransform, true);
                    popupShown = true;
                }
            }
            else
            {
                lastHoveredBar?.OnShowPopup.Invoke(RectTransform, false);
                lastHoveredBar = null;
            }

            yield return null;
        }

        // After exit, any popup still tied to the last bar is hidden.
        lastHoveredBar?.OnShowPopup.Invoke(RectTransform, false);
    }

    public void OnPointerExit(PointerEventData pointer) => _pointerEntered = false;

    public void OnPointerClick(PointerEventData pointer)
    {
        // Drags, non-left buttons and events already consumed elsewhere are ignored.
        if (pointer.dragging || pointer.button != PointerEventData.InputButton.Left || pointer.used)
            return;

        float normalizedPos = GetNormalizedPos(pointer.GetWorldPosition().x);

        if (!TryGetBar(normalizedPos, out ResourceTimelineBar bar))
            return;

        // The event is marked used only when a bar was hit, so clicks on empty space stay
        // available to other handlers.
        pointer.Use();

        if (pointer.clickCount == 2)
            bar.OnDoubleClicked.Invoke();
        else
            bar.OnClicked.Invoke();
    }

    private bool TryGetBar(double normalizedPosition, out ResourceTimelineBar bar)
    {
        bar = null;

        // Among overlapping bars, the first bar without IsMob wins at once; otherwise the last
        // matching IsMob bar is returned. Both ends of each Area count as inside.
        foreach (ResourceTimelineBar rBar in Row.Bars)
        {
            if (rBar.Area.min > normalizedPosition || rBar.Area.max < normalizedPosition)
                continue;

            bar = rBar;
            
            if (!bar.IsMob)
                return true;
        }

        return bar != null;
    }

    private float GetNormalizedPos(float worldPosX)
    {
        Rect worldRect = RectTransform.GetWorldRect();
        // Example: rect x 100, width 200 and pointer x 150 give 0.25; points outside the rect
        // clamp to 0 or 1.
        return Mathf.Clamp01((worldPosX - worldRect.x) / worldRect.width);
    }
}
