/*
 * Extends the ArcGIS camera controller with keyboard flying, pointer routing and orthographic
 * zoom. Awake resolves preferences, modifier keys and the camera mode, and enables the controller
 * only when the mode is Normal. W, S, A, D, Q and E add camera-relative directions to a vector
 * that GetTotalTranslation scales by speed, frame time and an optional Shift boost, then clears.
 * Keyboard and drag movement set two flags, which UpdateWorldMoveChanged combines to raise the
 * begin and end world-move hooks once per span of movement. An optional Modifier can replace the
 * mouse clicks and add to the mouse and zoom deltas.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using quaternion = Unity.Mathematics.quaternion;

[DisallowMultipleComponent]
[RequireComponent(typeof(HPTransform))]
public class VBArcGISCameraControllerComponent : ArcGISCameraControllerComponent, IDragHandler, IKeyInputHandler
{
    public static class ValvidexHooks
    {
        /// <summary>
        /// Both hooks default to empty lambdas, so unassigned hooks do nothing when invoked.
        /// </summary>
        public static System.Action onBeginWorldMove = () => { };
        public static System.Action onEndWorldMove = () => { };
    }
    
    private Camera _camera;
    private ArcGISLocationComponent _location;
    
    /// <summary>
    /// True while keyboard translation is non-zero. Together with _isWorldDragging it decides
    /// _isWorldMoving, which is the state the hooks last reported.
    /// </summary>
    private bool _isWorldWasding;
    private bool _isWorldDragging;
    private bool _isWorldMoving;
    /// <summary>
    /// The keyboard direction built up for the current frame. Keys add together, so W plus D gives
    /// forward plus right, and the vector is reset to zero each time the translation is taken.
    /// </summary>
    private double3 _movDir;
    /// <summary>
    /// The last position this controller saw, used to notice that something else moved the camera.
    /// </summary>
    private Vector3 _previousPosition;

    public IPreferences Preferences { get; private set; }
    public IModifierKeys ModifierKeys { get; private set; }
    public ICameraControllerModifier Modifier { get; set; }

    protected override void Awake()
    {
        TryGetComponent(out _camera);
        TryGetComponent(out _location);
        
        base.Awake();
        
        MinCameraHeight = -500d;
        Preferences = Injector.Resolve<IPreferences>();
        ModifierKeys = Injector.Resolve<IModifierKeys>();
        ICameraMode cameraMode = Injector.Resolve<ICameraMode>();
        // Only Normal enables the controller here; Pan or Orbit leave it disabled until something
        // sets enabled.
        enabled = cameraMode.ControlMode.Value == CameraControlMode.Normal;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        PointerManager.Instance.AddHandler(PointerPriority.Default, this);
        KeyInputManager.Instance.AddHandler(this);
        
        // Resetting the remembered position on enable keeps movement made while disabled from
        // being taken as external movement on the first update.
        _previousPosition = transform.position;

        INavCube.OnUniverseRotation += OnUniverseRotation;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PointerManager.Instance.RemoveHandler(PointerPriority.Default, this);
        KeyInputManager.Instance.RemoveHandler(this);
        
        INavCube.OnUniverseRotation -= OnUniverseRotation;
    }

    private void OnUniverseRotation(quaternion universeRotation)
    {
        hpTransform.UniverseRotation = universeRotation;
    }

    protected override Vector3 GetMousePosition()
    {
        return base.GetMousePosition() - (Vector3) _camera.pixelRect.position;
    }

    #region IKeyInputHandler

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Default;

    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Q, KeyCode.E };

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Press and held events add the direction, so movement continues each frame while the key
        // stays down and stops once it is released.
        if (keyEvent.Phase == KeyInputPhase.Up)
        {
            return;
        }

        switch (keyEvent.Key)
        {
            // W Add Camera Forward direction
            case KeyCode.W:
                _movDir += hpTransform.Forward.ToDouble3();
                break;

            // S Subtract Camera Forward Direction
            case KeyCode.S:
                _movDir -= hpTransform.Forward.ToDouble3();
                break;

            // A Subtract Camera Right Direction
            case KeyCode.A:
                _movDir -= hpTransform.Right.ToDouble3();
                break;

            // D Add Camera Right Direction
            case KeyCode.D:
                _movDir += hpTransform.Right.ToDouble3();
                break;

            // E Add Camera Up Direction
            case KeyCode.E:
                _movDir += hpTransform.Up.ToDouble3();
                break;

            // Q Subtract Camera Up Direction
            case KeyCode.Q:
                _movDir -= hpTransform.Up.ToDouble3();
                break;

            default:
                return;
        }

        keyEvent.Use();
    }

    #endregion IKeyInputHandler

    protected override void UpdateImplementation()
    {
        // When the camera moved since the last update without this controller, the whole base
        // update is skipped for that frame. The new position is stored, and control resumes from
        // there on the next frame.
        bool hasExternalMovement = CheckForExternalMovement();

        if (hasExternalMovement)
        {
            return;
        }

        base.UpdateImplementation();

        // Stored after the base update so the controller's own movement is not mistaken for
        // external movement on the next frame.
        _previousPosition = transform.position;
    }

    protected override void UpdateSpeed(double height)
    {
        // The height is passed as an absolute value, so positions below zero are treated like the
        // same distance above.
        base.UpdateSpeed(math.abs(height));
    }

    protected override double3 GetTotalTranslation()
    {
        // For example, speed 100, a 0.02 s frame and Boost 3 with Shift held give 6 units per unit
        // of direction. Two keys give a longer diagonal, since the direction is not normalized.
        float timeDelta = TranslationSpeed * Time.deltaTime;

        if (ModifierKeys.Shift)
        {
            timeDelta *= Preferences.Boost.Value;
        }

        double3 totalTranslation = _movDir * timeDelta;
        
        // Cleared after every read, so movement continues only while key events keep arriving.
        _movDir = new double3();

        return totalTranslation;
    }

    protected override void CheckMoveCamera(double3 totalTranslation)
    {
        base.CheckMoveCamera(totalTranslation);

        bool isMoving = !totalTranslation.Equals(double3.zero);

        if (isMoving != _isWorldWasding)
        {
            _isWorldWasding = isMoving;
            UpdateWorldMoveChanged();
        }
    }

    protected override float GetMouseScollValue()
    {
        // Scroll is ignored whenever PointerManager.HasNoPointersHovering is true.
        return PointerManager.Instance.HasNoPointersHovering ? 0 : GetZoomDelta();
    }

    protected override double GetMouseScollDelta(double altitude)
    {
        // The zoom step scales with distance from zero altitude, with a floor of 1. For example,
        // altitude 2000, Zoom 0.1 and one scroll notch give 200.
        return math.max(1, math.abs(altitude)) * Preferences.Zoom.Value * GetZoomDelta();
    }

    private float GetZoomDelta()
    {
        float zoomDelta = Input.mouseScrollDelta.y;
        
        if (Modifier != null)
        {
            zoomDelta += Modifier.ZoomDelta;
        }

        return zoomDelta;
    }

    #region WorldMove

    private void UpdateWorldMoveChanged()
    {
        // Begin fires once when either source starts, and end fires only when both have stopped. A
        // drag that goes on after the keys are released therefore raises no extra events.
        if (!_isWorldMoving && (_isWorldDragging || _isWorldWasding))
        {
            _isWorldMoving = true;
            
            ValvidexHooks.onBeginWorldMove?.Invoke();
        }
        else if (_isWorldMoving && !_isWorldDragging && !_isWorldWasding)
        {
            _isWorldMoving = false;
            
            ValvidexHooks.onEndWorldMove?.Invoke();
        }
    }

    #endregion WorldMove

    #region External Movement

    /// <summary>
    /// We have to check this to reset pivot especially for shared camera.
    /// Otherwise camera would use wrong pivot as its original position, and we can't return to last place.
    /// </summary>
    private bool CheckForExternalMovement()
    {
        Vector3 currentCameraPosition = transform.position;

        if (currentCameraPosition == _previousPosition)
        {
            return false;
        }

        _previousPosition = currentCameraPosition;

        return true;
    }

    #endregion External Movement
    
    protected override bool IsMouseLeftClicked()
    {
        if (Modifier == null)
        {
            return base.IsMouseLeftClicked();
        }

        // When a Modifier is present it replaces the mouse button state entirely instead of being
        // combined with it.
        return Modifier.IsLeftClick;
    }

    protected override bool IsMouseRightClicked()
    {
        if (Modifier == null)
        {
            return base.IsMouseRightClicked();
        }

        return Modifier.IsRightClick;
    }

    protected override Vector3 GetDeltaMouse()
    {
        Vector2 deltaMouse = default;
        
        // The pointer delta is used only while this handler holds the pointer claim; otherwise
        // only the Modifier's delta applies.
        if (PointerManager.Instance.HasClaimed(this))
        {
            deltaMouse = PointerManager.Instance.MouseDelta;
        }

        if (Modifier != null)
        {
            deltaMouse += Modifier.MouseDelta;
        }

        return deltaMouse;
    }

    void IDragHandler.OnDrag(PointerEventData pointer)
    {
        pointer.Use();
    }

    protected override void DragMouseEvent()
    {
        bool oldFirstDragStep = firstDragStep;
        
        base.DragMouseEvent();

        // firstDragStep turning true again marks the end of a drag, which clears the dragging
        // flag.
        if (!oldFirstDragStep && firstDragStep)
        {
            _isWorldDragging = false;
            UpdateWorldMoveChanged();
        }
    }

    protected override void LocalDragging(ref double3 cartesianPosition)
    {
        bool oldFirstDragStep = firstDragStep;
        
        base.LocalDragging(ref cartesianPosition);

        // A drag counts as moving the world only once firstDragStep flips from true to false
        // during the base call.
        if (oldFirstDragStep && !firstDragStep)
        {
            _isWorldDragging = true;
            UpdateWorldMoveChanged();
        }
    }

    protected override void GlobalDragging(ref double3 cartesianPosition, ref quaternion cartesianRotation)
    {
        bool oldFirstDragStep = firstDragStep;
        
        base.GlobalDragging(ref cartesianPosition, ref cartesianRotation);

        if (oldFirstDragStep && !firstDragStep)
        {
            _isWorldDragging = true;
            UpdateWorldMoveChanged();
        }
    }

    protected override double3 GetMouseRayCastDirection()
    {
        bool orthographic = _camera.orthographic;
        // Perspective is forced only for the base ray computation and then restored, so the
        // direction is worked out as in perspective mode.
        _camera.orthographic = false;

        double3 mouseRayCastDirection = base.GetMouseRayCastDirection();
        _camera.orthographic = orthographic;

        return mouseRayCastDirection;
    }

    protected virtual void LateUpdate()
    {
        if (!_camera.orthographic)
        {
            return;
        }

        // In orthographic mode, zoom is applied here by resizing orthographicSize by 10% per step.
        // For example, a scroll of 1.5 rounds up to 2 steps and shrinks a size of 100 to 81.
        float mouseScrollDelta = GetMouseScollValue();
        if (mouseScrollDelta == 0)
        {
            return;
        }

        float orthographicSize = _camera.orthographicSize;

        int sign = Math.Sign(mouseScrollDelta);
        int times = (int) Math.Ceiling(Math.Abs(mouseScrollDelta));

        for (int i = 0; i < times; i++)
        {
            orthographicSize *= (float) (1 - sign * 0.1);
        }

        _camera.orthographicSize = orthographicSize;
    }

    public void OnPerspectiveOrOrthographicChanged(bool isOrthographic)
    {
        if (!isOrthographic)
        {
            return;
        }
        
        // Altitude is made absolute so heights below zero still give a positive size.
        float altitude = Mathf.Abs((float) _location.Position.Z);
        
        float verticalRadians = _camera.fieldOfView * 0.5f;
        _camera.orthographicSize = Mathf.Atan(verticalRadians) * altitude * 0.3333f;
    }
}
