/*
 * Turns Unity pointer events into camera input for orbit and pan modes. It registers as a delayed
 * pointer handler and, when the GameObject has a VBArcGISCameraControllerComponent, as that
 * controller's modifier. One-pointer drags orbit the camera in Orbit mode, two-pointer drags zoom
 * it, and a quick second left press switches to Pan. Releasing a pointer while another stays still
 * retargets the orbit. ZoomDelta, MouseDelta and the right-click flag hold only the current
 * frame's gesture, because LateUpdate clears them.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class CameraTouchControls : MonoBehaviour
    , IPointerDownHandler
    , IPointerUpHandler
    , IDragHandler
    , ICameraControllerModifier
{
    /// <summary>
    /// A left press counts as a double click when it comes within 0.25 seconds or within 3 frames
    /// of the previous press; either test is enough.
    /// </summary>
    private const double DoubleClickPeriod = 0.25;
    private const int DoubleClickFrames = 3;

    /// <summary>
    /// NaN makes the time test false until a first click has been recorded.
    /// </summary>
    private double _lastClickTime = double.NaN;
    private int _lastClickFrame = -1;

    /// <summary>
    /// Set during drag handling and reset to zero in LateUpdate, so a reader sees only this frame's
    /// gesture.
    /// </summary>
    public float ZoomDelta { get; private set; }
    public Vector2 MouseDelta { get; private set; }

    private VBArcGISCameraControllerComponent _cameraController;
    private TouchGesture _currentGesture;
    /// <summary>
    /// Set only by a two-pointer drag in Pan mode, so IsRightClick can report it; LateUpdate clears
    /// it.
    /// </summary>
    private bool _isRightClick;

    [Inject][UsedImplicitly] public readonly IPointerManager PointerManager;
    [Inject][UsedImplicitly] public readonly ICameraMode CameraMode;
    [Inject][UsedImplicitly] public readonly IOrbitCamera OrbitCamera;

    /// <summary>
    /// True only while no touch gesture is running, no two-finger pan is active and mouse button 0
    /// is held.
    /// </summary>
    public bool IsLeftClick => _currentGesture == TouchGesture.None
        && !_isRightClick
        && Input.GetMouseButton(0)
        ;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the flag is true for a two-finger pan, or when exactly
    /// one pointer is down and mouse button 1 is held.
    /// </summary>
    public bool IsRightClick => _isRightClick
        || PointerManager.IdToPointerDown.Count == 1 && Input.GetMouseButton(1)
        ;

    public enum TouchGesture
    {
        None,
        OneFingerDrag,
        TwoFingerPinch,
        TwoFingerDrag,
    }

    /// <summary>
    /// Registration happens on every enable; the pointer handler is removed on disable.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (TryGetComponent(out _cameraController))
        {
            _cameraController.Modifier = this;
        }

        PointerManager.AddHandler(PointerPriority.Delayed, this);
    }

    protected virtual void OnDisable()
    {
        PointerManager.RemoveHandler(PointerPriority.Delayed, this);
    }

    /// <summary>
    /// When a second pointer goes down, this handler claims the other pointer and marks the new
    /// event used, so both belong to the two-pointer gesture.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData pointer)
    {
        _currentGesture = TouchGesture.None;

        if (pointer.button == PointerEventData.InputButton.Left)
        {
            if (PointerManager.IdToPointerDown.Count == 1)
            {
                DetectDoubleClick();
            }
        }

        if (PointerManager.IdToPointerDown.Count == 2)
        {
            foreach (var p in PointerManager.IdToPointerDown.Values)
            {
                if (p != pointer)
                {
                    PointerManager.TryClaim(p, this);
                    pointer.Use();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A tap counts only when the released pointer never dragged and the one pointer still down is
    /// not dragging either.
    /// </summary>
    public virtual void OnPointerUp(PointerEventData pointer)
    {
        _currentGesture = TouchGesture.None;

        if (pointer.dragging)
        {
            return;
        }

        if (PointerManager.IdToPointerDown.Count == 1)
        {
            foreach (var occupiedPointer in PointerManager.IdToPointerDown.Values)
            {
                if (occupiedPointer.dragging)
                {
                    return;
                }
            }

            HandleTwoPointerTap(pointer);
        }
    }

    /// <summary>
    /// Counts other than one or two pointers are ignored.
    /// </summary>
    public virtual void OnDrag(PointerEventData pointer)
    {
        var count = PointerManager.IdToPointerDown.Count;
        switch (count)
        {
            case 1:
                HandleOnePointerGesture(pointer);
                break;

            case 2:
                foreach (var p in PointerManager.IdToPointerDown.Values)
                {
                    // Skips a pointer that another handler has claimed; if every other pointer is
                    // claimed, the gesture state is reset below.
                    if (p != pointer && !PointerManager.IsClaimedByOther(p, this))
                    {
                        HandleTwoPointerGesture(p, pointer);
                        return;
                    }
                }

                _currentGesture = TouchGesture.None;
                break;
        }
    }

    private void HandleOnePointerGesture(PointerEventData pointer)
    {
        switch (_currentGesture)
        {
            case TouchGesture.None:
            case TouchGesture.OneFingerDrag:
                if (CameraMode.ControlMode.Value == CameraControlMode.Orbit)
                {
                    MouseDelta = pointer.delta;
                    // The pointer's pixel delta is halved before orbiting; in modes other than
                    // Orbit a single-pointer drag does nothing here.
                    OrbitCamera.DragToOrbit(MouseDelta * 0.5f);
                }
                break;
        }
    }

    /// <summary>
    /// Both events are consumed, and the pair is always handled as a pinch.
    /// </summary>
    private void HandleTwoPointerGesture(PointerEventData pointer0, PointerEventData pointer1)
    {
        pointer0.Use();
        pointer1.Use();

        HandleTwoPointerPinch(pointer0, pointer1);
    }

    private void DetectDoubleClick()
    {
        var frameCount = Time.frameCount;
        var time = Time.timeSinceLevelLoadAsDouble;

        // For example, a press at frame 100 followed by one at frame 102 gives 100 + 3 > 102, so
        // it is a double click whatever the elapsed time.
        if (_lastClickFrame + DoubleClickFrames > frameCount || _lastClickTime + DoubleClickPeriod > time)
        {
            OnDoubleClick();
        }

        _lastClickFrame = frameCount;
        _lastClickTime = time;
    }

    private void OnDoubleClick()
    {
        CameraMode.ControlMode.Value = CameraControlMode.Pan;
    }

    /// <summary>
    /// Classifies a pair in which at least one pointer is dragging as either a pinch or a drag, and
    /// then applies that gesture.
    /// </summary>
    private void AnalyseTwoPointerGesture(PointerEventData pointer0, PointerEventData pointer1)
    {
        if (!pointer0.dragging && !pointer1.dragging)
        {
            return;
        }

        // The unit vector from pointer1's press position to pointer0's; each pointer's drag is
        // measured against this line.
        var direction = pointer0.pressPosition - pointer1.pressPosition;
        direction.Normalize();
        CalculateDotDelta(pointer0, direction, out var gesture0Dot, out var gesture0Delta);
        CalculateDotDelta(pointer1, direction, out var gesture1Dot, out var gesture1Delta);
        if (IsPinch(gesture0Dot, gesture1Dot, gesture0Delta, gesture1Delta))
        {
            _currentGesture = TouchGesture.TwoFingerPinch;
            HandleTwoPointerPinch(pointer0, pointer1);
        }
        else
        {
            _currentGesture = TouchGesture.TwoFingerDrag;
            HandleTwoPointerDrag(pointer0, pointer1);
        }
    }

    /// <summary>
    /// Returns the pointer's total drag distance since its press and the cosine between that drag
    /// and direction, or zeros when the pointer is not dragging.
    /// </summary>
    private static void CalculateDotDelta(PointerEventData pointer, Vector2 direction, out float dot, out float magnitude)
    {
        if (pointer.dragging)
        {
            var delta = pointer.position - pointer.pressPosition;
            magnitude = delta.magnitude;
            dot = Vector2.Dot(direction, delta / magnitude);
        }
        else
        {
            dot = 0;
            magnitude = 0;
        }
    }

    private static readonly float OneOverRoot2 = 1 / Mathf.Sqrt(2);

    /// <summary>
    /// With one still pointer, a pinch needs the other to move within 45 degrees of the line
    /// through the presses. Otherwise the cosines are weighted by distance: magnitudes 10 and 10
    /// with dots 0.9 and 0.8 give 0.45 + 0.4 = 0.85, which is above 0.707, so it is a pinch.
    /// </summary>
    private static bool IsPinch(float dot0, float dot1, float magnitude0, float magnitude1)
    {
        if (dot1 == 0)
        {
            return dot0 > OneOverRoot2 || dot0 < -OneOverRoot2;
        }

        if (dot0 == 0)
        {
            return dot1 > OneOverRoot2 || dot1 < -OneOverRoot2;
        }

        var sum = magnitude0 + magnitude1;
        dot0 *= magnitude0 / sum;
        dot1 *= magnitude1 / sum;
        return dot0 + dot1 > OneOverRoot2;
    }

    private void HandleTwoPointerPinch(PointerEventData pointer0, PointerEventData pointer1)
    {
        var previousPosition0 = pointer0.position - pointer0.delta;
        var previousPosition1 = pointer1.position - pointer1.delta;
        var previousDistance = (previousPosition0 - previousPosition1).magnitude;
        var pointerDistance = (pointer0.position - pointer1.position).magnitude;
        // For example, fingers that were 200 px apart and are now 220 px apart give 20.
        ZoomDelta = pointerDistance - previousDistance;
        ZoomDelta *= ScreenDPI.Value * 1e-3f; // Linear zoom makes things bigger than expected on mobile

        // Pinch to zoom camera
        switch (CameraMode.ControlMode.Value)
        {
            case CameraControlMode.Orbit:
                // For example, ZoomDelta 20 at 400 DPI becomes 8 after the DPI scaling, so Zoom
                // receives 0.2.
                OrbitCamera.Zoom(ZoomDelta * 0.025f);
                break;
        }
    }

    private void HandleTwoPointerDrag(PointerEventData pointer0, PointerEventData pointer1)
    {
        // For example, both deltas of (5,0) at 200 DPI give (10,0) * -100 / 200 = (-5,0).
        MouseDelta = (pointer0.delta + pointer1.delta) * -100 / ScreenDPI.Value;

        // Two-finger drag like right mouse button
        switch (CameraMode.ControlMode.Value)
        {
            case CameraControlMode.Pan:
                // Pan is left to whatever reads IsRightClick, as if the right mouse button were
                // held.
                _isRightClick = true;
                break;

            case CameraControlMode.Orbit:
                // The -0.5 factor reverses the negation above and halves the result, so (-5,0)
                // orbits by (2.5,0).
                OrbitCamera.DragToOrbit(MouseDelta * -0.5f);
                break;

            default:
                UtilityLogger.LogUnhandled(CameraMode.ControlMode.Value);
                break;
        }
    }

    /// <summary>
    /// Clears the per-frame outputs after other scripts have read them during Update.
    /// </summary>
    protected virtual void LateUpdate()
    {
        ZoomDelta = 0;
        MouseDelta = default;
        _isRightClick = false;
    }

    private void HandleTwoPointerTap(PointerEventData pointer)
    {
        // Switches to Orbit and asks the orbit camera to aim at the screen point where the pointer
        // was released.
        CameraMode.ControlMode.Value = CameraControlMode.Orbit;
        OrbitCamera.TrySetTargetScreenPosition(pointer.position);
    }
}
