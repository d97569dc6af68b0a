/*
 * Keeps a pick marker on a horizontally scrolling content in line with a normalised time, and
 * shows snap buttons when the marker lies outside the visible part. Dragging the marker or
 * clicking the content turns the pointer x into a 0..1 fraction of the content and raises
 * OnSetCurrentDateTime. The marker moves only when CurrentDateTimeChanged is called with a new
 * value. The snap buttons ask Scrollbar to bring the marker into view, and every path that can
 * change visibility ends in OnScroll.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimePick : MonoBehaviour
{
    public event Action<float> OnSetCurrentDateTime = delegate { };
    public HorizontalMinMaxScrollbar Scrollbar;
    [field: Header("Pick")]
    [field: SerializeField] public RectTransform Pick { get; private set; }
    [field: SerializeField] public PointerHandler PickPointerHandler { get; private set; }

    [field: Header("Content")]
    [field: SerializeField] public PointerHandler ContentPointerHandler { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Button SnapLeftButton { get; private set; }
    [field: SerializeField] public Button SnapRightButton { get; private set; }

    private ScrollRect _scrollRect;
    /// <summary>
    /// Extra margin in content units that the marker may pass beyond the viewport edge before a
    /// snap button appears.
    /// </summary>
    private float _padding = 9;

    private void Awake()
    {
        _scrollRect = GetComponentInParent<ScrollRect>();
        _scrollRect.onValueChanged.AddListener(_ => OnScroll());
        PickPointerHandler.OnDrag += SetPickPosition;
        ContentPointerHandler.OnPointerClick += SetPickPosition;
        SnapLeftButton.onClick.AddListener(() => SetScrollRectPos(true));
        SnapRightButton.onClick.AddListener(() => SetScrollRectPos(false));
        SnapLeftButton.gameObject.SetActive(false);
        SnapRightButton.gameObject.SetActive(false);
        // Places the marker at the start and sets the initial state of the snap buttons.
        CurrentDateTimeChanged(0);
    }

    public void CurrentDateTimeChanged(double currentDateTimeNormalized)
    {
        SetPickAnchors(currentDateTimeNormalized);
        OnScroll();
    }

    private void OnScroll()
    {
        // Unity's null check returns early when the ScrollRect is missing or destroyed.
        if (!_scrollRect)
        {
            return;
        }

        var trueWidth = _scrollRect.content.rect.width - _scrollRect.viewport.rect.width;
        var leftSide = _scrollRect.horizontalNormalizedPosition * trueWidth;
        // Content 1000 wide and viewport 400 give trueWidth 600; at scroll 0.5 leftSide is 300,
        // the left edge is (300-9)/1000 = 0.291 and the right edge is (300+400+9)/1000 = 0.709.
        var leftSideNormalized = (leftSide - _padding) / _scrollRect.content.rect.width;
        var rightSideNormalized = (leftSide + _scrollRect.viewport.rect.width + _padding) / _scrollRect.content.rect.width;
        // With the marker at 0.2 and the edges above, only the left snap button is shown.
        SnapLeftButton.gameObject.SetActive(Pick.anchorMin.x < leftSideNormalized);
        SnapRightButton.gameObject.SetActive(Pick.anchorMin.x > rightSideNormalized);
    }

    private void SetPickPosition(PointerEventData mouseEvent)
    {
        var rect = _scrollRect.content.GetWorldRect();
        // Clamp01 maps clicks or drags past either end of the content to 0 or 1.
        var normalizedX = Mathf.Clamp01((mouseEvent.GetWorldPosition().x - rect.x) / rect.width);
        OnSetCurrentDateTime.Invoke(normalizedX);
        OnScroll();
    }

    private void SetPickAnchors(double normalizedPos)
    {
        // Setting min and max to the same x pins the marker at that fraction of its parent's width
        // and leaves the vertical anchors unchanged.
        Pick.anchorMin = new Vector2((float)normalizedPos, Pick.anchorMin.y);
        Pick.anchorMax = new Vector2((float)normalizedPos, Pick.anchorMax.y);
    }

    private void SetScrollRectPos(bool isLeft)
    {
        Scrollbar.FocusTarget(Pick.anchorMin.x, isLeft);
        OnScroll();
    }
}
