/*
 * A draggable UI handle whose horizontal position stands for a fraction of the width of
 * SliderBounds. Start caches the RectTransform, the parent Canvas and a camera, and records the
 * handle's anchored position as a baseline. OnDrag turns the pointer's x into a fraction of the
 * bounds' world rect and passes it to SetDistancePercent. That method clamps the fraction to the
 * current limits, moves the handle and raises OnNormalisedValueChanged. SetMinMaxLimits reapplies
 * the current value, so the handle is clamped again as soon as the limits change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CurrentTimePick : Selectable, IPointerDownHandler, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    public event Action<float> OnNormalisedValueChanged = delegate { };
    public event Action OnDragBegin = delegate { };
    public event Action OnDragEnd = delegate { };
    /// <summary>
    /// Starts at -1, outside any usual range, so a SetMinMaxLimits call before any drag clamps it
    /// up to the new minimum (limits 0.2..0.8 give 0.2).
    /// </summary>
    public float CurrentPercent { get; private set; } = -1;
    [field: Header("UI Camera")]
    [field:SerializeField] public Camera CustomCamera { get; private set; }
    [field: Header("Bounds")]
    [field:SerializeField] public RectTransform SliderBounds { get; private set; }

    private float _maxLimit = 1f;
    private float _minLimit = 0f;

    private Camera _mainCamera;
    private Canvas _parentCanvas;
    private RectTransform _rectTransform;
    private bool _isOverlayCanvas;
    private Vector2 _dragStartAnchoredPosition;

    protected override void Start()
    {
        base.Start();

        _rectTransform = GetComponent<RectTransform>();
        _parentCanvas = GetComponentInParent<Canvas>();
        _isOverlayCanvas = _parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay;

        var canvasCamera = _parentCanvas.worldCamera;
        // Camera priority is the serialized CustomCamera, then the canvas camera, then
        // Camera.main; only non-overlay canvases use it, in OnDrag.
        _mainCamera = CustomCamera != null ? CustomCamera : canvasCamera != null ? canvasCamera : Camera.main;
        _dragStartAnchoredPosition = _rectTransform.anchoredPosition;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        // Refreshes the baseline on every press, so the handle keeps the y it has at that moment
        // while x is rewritten.
        _dragStartAnchoredPosition = _rectTransform.anchoredPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // On an overlay canvas, screen pixels are used directly as the x value; other canvases go
        // through the camera to reach world space.
        var localPos = _isOverlayCanvas ? eventData.position.x : _mainCamera.ScreenToWorldPoint(eventData.position).x;
        var worldRect = SliderBounds.GetWorldRect();
        var left = worldRect.x;
        var width = worldRect.width;
        // Pointer x 300 over bounds starting at 100 with width 400 gives (300-100)/400 = 0.5;
        // values outside 0..1 are clamped next.
        var normalisedDist = (localPos - left) / width;
        SetDistancePercent(normalisedDist);
    }

    public void SetMinMaxLimits(float minLimit, float maxLimit)
    {
        _minLimit = minLimit;
        _maxLimit = maxLimit;
        SetDistancePercent(CurrentPercent);
    }

    public void SetDistancePercent(float newPercent)
    {
        // ClampDistancePercent alone moves the handle without raising the event; this wrapper adds
        // the notification.
        ClampDistancePercent(newPercent);
        OnNormalisedValueChanged(CurrentPercent);
    }

    public void ClampDistancePercent(float newPercent)
    {
        newPercent = Mathf.Clamp(newPercent, _minLimit, _maxLimit);

        // Lets the method run even when Start has not yet cached the transform.
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        CurrentPercent = newPercent;
        var newPos = _dragStartAnchoredPosition;
        // The fraction is scaled by the local rect width of the bounds: 0.5 of a 400-wide bounds
        // puts the handle at x = 200.
        newPos.x = newPercent * SliderBounds.rect.width;
        _rectTransform.anchoredPosition = newPos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDragEnd();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragBegin();
    }
}
