/*
 * Turns mouse-wheel input on a ScrollRect into an eased vertical scroll. OnScroll moves a target
 * position, and FixedUpdate damps the real position toward it until the velocity reaches zero,
 * then ResetScrolling ends the session. A preference switches between this and the plain
 * ScrollRect scroll. Drags are passed to ScrollRect only when OverrideDragEvents is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Smoothes ScrollRect scrolling and listens to preferences to adapt to user preferences of enabling/disabling the feature.
/// </summary>
public class SmoothScrollRect : ScrollRect, IScrollHandler, IDragHandler
{
    [Inject] private readonly IPreferences Preferences;

    public event Action OnStartScrolling = () => { };

    private bool _scrolling;
    private float _currentVelocity;
    private float _scrollTarget;
    /// <summary>
    /// Stays true when no preferences are injected.
    /// </summary>
    private bool _isSmoothing = true;

    private const float SmoothTime = 0.3f;

    public bool OverrideDragEvents;

    protected override void Awake()
    {
        base.Awake();

        if (Preferences != null)
        {
            Preferences.SmoothScrolling.OnValueChangedTo += OnSmoothScrollingChangedTo;
            OnSmoothScrollingChangedTo(Preferences.SmoothScrolling.Value);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Preferences != null)
        {
            Preferences.SmoothScrolling.OnValueChangedTo -= OnSmoothScrollingChangedTo;
        }
    }

    private void OnSmoothScrollingChangedTo(bool isSmoothing)
    {
        _isSmoothing = isSmoothing;
        ResetScrolling();
    }
    public override void OnBeginDrag(PointerEventData pointer)
    {
        if (OverrideDragEvents)
        {
            base.OnBeginDrag(pointer);
        }
    }
    public override void OnDrag(PointerEventData pointer)
    {
        if (OverrideDragEvents)
        {
            base.OnDrag(pointer);
        }
    }
    public override void OnScroll(PointerEventData eventData)
    {
        if (!_isSmoothing)
        {
            base.OnScroll(eventData);
            return;
        }

        // OnStartScrolling fires once per scrolling session, until ResetScrolling clears the flag.
        if (_scrolling == false)
        {
            OnStartScrolling?.Invoke();
            _scrolling = true;
        }

        // The wheel step as a fraction of content height. Example: scrollDelta.y 1,
        // scrollSensitivity 1 and content height 2000 give 0.0005, added to the target, which is
        // kept within 0..1.
        var delta = eventData.scrollDelta.y * scrollSensitivity / content.rect.height;

        _scrollTarget = Mathf.Clamp01(_scrollTarget += delta);
    }

    private void FixedUpdate()
    {
        if (_scrolling && _isSmoothing)
        {
            var nextPos = Mathf.SmoothDamp(verticalNormalizedPosition, _scrollTarget, ref _currentVelocity, SmoothTime);
            SetNormalizedPosition(Mathf.Clamp01(nextPos), 1);

            // A velocity of exactly zero ends the session, with the position snapped to the
            // target.
            if (_currentVelocity == 0)
            {
                verticalNormalizedPosition = _scrollTarget;
                ResetScrolling();
            }
        }
    }

    /// <summary>
    /// Syncs the target to the current position so the next wheel input starts from where the
    /// content actually is.
    /// </summary>
    public void ResetScrolling()
    {
        _currentVelocity = 0;
        _scrollTarget = verticalNormalizedPosition;
        _scrolling = false;
    }

    /// <summary>
    /// Without smoothing the position jumps at once; with smoothing, FixedUpdate moves toward the
    /// new target.
    /// </summary>
    public void ScrollToPosition(float normalizedPosition)
    {
        if (!_isSmoothing) verticalNormalizedPosition = normalizedPosition;
        else if (_scrolling == false)
        {
            OnStartScrolling?.Invoke();
            _scrolling = true;
        }

        _scrollTarget = normalizedPosition;
    }

    public void SetNormalizedVerticalPosition(float normalizedPosition)
    {
        verticalNormalizedPosition = normalizedPosition;
        ResetScrolling();
    }
}
