using Esri.GameEngine.View;
using Esri.HPFramework;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Applies to a Unity Or HP camera. This component provides orbiting camera behavior
/// by letting users view the target they pick from any angle.
/// <para />
/// Orbiting uses the Alt key with the middle mouse button, zooming uses the mouse scroll wheel or the Alt and Control keys with the middle mouse button,
/// and panning uses the middle mouse button alone.
/// </summary>
[DefaultExecutionOrder(10000)]
public class OrbitCamera : MonoBehaviour, IOrbitCamera,
    IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /// <summary>
    /// Orbit is measured in degrees per inch of drag, because the scaled delta is divided by
    /// ScreenDPI. A 96 px drag at 96 DPI turns 50 degrees.
    /// </summary>
    public readonly static Vector2 OrbitSensitivity = new(50, 50);
    /// <summary>
    /// The pivot marker's scale per unit of distance. At distance 100 it is 2 units, which keeps
    /// its on-screen size roughly constant.
    /// </summary>
    public readonly static Vector3 BaseTargetScale = new(0.02f, 0.02f, 0.02f);

    public Camera camera;

    /// <summary>
    /// Set this in the inspector to make the camera rotate around that gameobject. If not set, a target object is created.
    /// Do not parent the target to the camera.
    /// </summary>
    public Transform target;
    public Vector3 targetOffset;

    private Transform _transform;
    private HPTransform _hpTransform;

    public float distance = 10.0f;
    public float maxDistance = 1000.0f;
    public float minDistance = 0.6f;
    public float minOrthographicSize = 0.05f;

    public int yMinLimit = -90;
    public int yMaxLimit = 90;

    public float zoomDragRate = -10; // Negative to account for the double negative from flipping the screen position into clip space.
    public float zoomScrollRate = -0.35f; // Negative because scroll wheel 'up' moves away from the screen and into the distance.
    public float panSpeed = 0.3f;
    public float zoomDampening = 5.0f;

    private float _currentDistance;
    private float _desiredDistance;

    /// <summary>
    /// We cache the target's screen point instead of calculating it on the fly for two reasons.
    /// 1. If the objects distance from the camera changes and it is an orthographic camera, the screen space position changes, throwing off orbit calculations.
    /// 2. Screen space rotation is just a lot easier.
    /// </summary>
    private Vector2 _targetScreenPosition;
    private Vector3 _directionFromTarget;
    private Vector3 _eulerFromTarget;
    /// <summary>
    /// Camera can't (easily) detect changes in its own position, which means the camera won't orbit effectively if our rig moves it around, so we'll double-check the 
    /// position of the camera each frame with this value.
    /// </summary>
    private Vector3 _cameraPosition;

    /// <summary>
    /// Null when the press hit nothing in the scene. Panning then falls back to the untargeted
    /// mode.
    /// </summary>
    private Vector3? _pressWorldPosition;
    private int _pointerDownFrame;
    /// <summary>
    /// On the frame of the press, this stored delta is used instead of MouseDelta, so the press
    /// frame's movement still counts.
    /// </summary>
    private Vector2 _pointerDownDelta;

    [Inject]
    public readonly IPreferences Preferences;

    [Inject]
    public readonly IPointerManager PointerManager;

    [Inject]
    public readonly IModifierKeys ModifierKeys;

    [Inject]
    public readonly VALVIDEX.Placement.ISceneRaycaster SceneRaycaster;

    [Inject]
    public readonly IFocusCamera FocusCamera;

    /// <summary>
    /// When the scroll wheel is used, each step changes the distance by (zoomScrollRate * ZoomModifier * Preferences.Zoom).
    /// </summary>
    private const float ZoomModifier = 10;

    #region Unity Events

    protected virtual void Awake()
    {
        _transform = camera.transform;
        _hpTransform = camera.GetComponent<HPTransform>();

        if (target == null)
        {
            target = new GameObject("OrbitCamera Target").transform;
        }

        Preferences.OrbitCameraShowPivot.OnValueChangedTo += SetTargetVisible;

        var cameraMode = Injector.Resolve<ICameraMode>();
        // The component starts disabled unless the orbit control mode is active.
        enabled = cameraMode.ControlMode.Value == CameraControlMode.Orbit;
    }

    protected virtual void OnDestroy()
    {
        Preferences.OrbitCameraShowPivot.OnValueChangedTo -= SetTargetVisible;
    }

    protected virtual void OnEnable()
    {
        // Syncing the cached position first stops HandleExternalMove from treating the enable as
        // an outside move.
        _cameraPosition = _transform.position;

        // Set the target's initial position in front of the camera.
        float currentDistance = _currentDistance > 0 ? _currentDistance : distance;
        target.position = _cameraPosition + _transform.forward * currentDistance;
        OnTargetMoved();
        CalculateTargetScale();
        SetTargetVisible(Preferences.OrbitCameraShowPivot.Value);

        PointerManager.AddHandler(PointerPriority.Camera, this);
        FocusCamera.OnFocus += OnFocus;
        INavCube.OnUniverseRotation += OnUniverseRotation;
    }

    protected virtual void OnDisable()
    {
        SetTargetVisible(false);
        PointerManager.RemoveHandler(PointerPriority.Camera, this);
        FocusCamera.OnFocus -= OnFocus;
        INavCube.OnUniverseRotation -= OnUniverseRotation;
    }

    /// <summary>
    /// Keeps the target on the same screen point while the rotation changes. It stores the target's
    /// screen point, rotates, then shifts the camera by the gap between the target and where that
    /// screen point now lands.
    /// </summary>
    private void OnUniverseRotation(quaternion universeRotation)
    {
        if (_hpTransform is null) 
        {
            _hpTransform = camera.GetComponent<HPTransform>();
        }

        if (_hpTransform == null)
        {
            Debug.LogWarning("HPTransform component not found on camera.");
            return;
        }

        Vector3 cachedScreenVector = camera.WorldToScreenPoint(target.position);

        _hpTransform.UniverseRotation = universeRotation;
        _hpTransform.UpdateUnityTransformWorldSpace();

        Vector3 newWorldVector = camera.ScreenToWorldPoint(cachedScreenVector);

        _cameraPosition = _transform.position + target.position - newWorldVector;
        _transform.position = _cameraPosition;

        _hpTransform.UniversePosition = _transform.position.ToUniversePosition();

        OnTargetMoved();
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData pointer)
    {
        if (pointer.button == PointerEventData.InputButton.Middle)
        {
            // Remembers the world point under the press so that a targeted pan keeps it under the
            // pointer.
            _pressWorldPosition = TryScreenToWorldPosition(pointer.pressPosition, out var pressWorldPosition) ? pressWorldPosition : null;

            _pointerDownFrame = Time.frameCount;
            _pointerDownDelta = pointer.delta;

            pointer.Use();
        }
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData pointer)
    {
        // A middle click without a drag moves the pivot to the clicked point.
        if (pointer.button == PointerEventData.InputButton.Middle && !pointer.dragging)
        {
            TrySetTargetScreenPosition(pointer.position);
            pointer.Use();
        }
    }

    void IDragHandler.OnDrag(PointerEventData pointer)
    {
        if (pointer.button == PointerEventData.InputButton.Middle)
        {
            // Orbit/Pan/Zoom drags have to be consumed to keep unintended things from moving, e.g. MRs, on the ground plane. Nothing else handles this middle click nicely,
            // and these calls won't hurt anything, so this is a good place to use() it.
            pointer.Use();
        }
    }

    /// <remarks>
    /// https://docs.unity3d.com/Manual/execution-order.html
    /// This method runs after all Update methods are called for all objects. This is good for doing camera scripts because you know that everything
    /// in the scene has been moved before the camera is updated.
    /// </remarks>
    protected virtual void LateUpdate()
    {
        HandleExternalMove();
        UpdateDrag();
        ScrollToZoom();

        // Exponential easing. With zoomDampening 5 at 60 fps, each frame closes about 8% of the
        // remaining gap.
        _currentDistance = Mathf.Lerp(_currentDistance, _desiredDistance, Time.deltaTime * zoomDampening);

        // calculate position based on the new currentDistance
        Vector3 position = target.position + _directionFromTarget * _currentDistance + targetOffset;
        // Storing the position in _cameraPosition lets next frame's HandleExternalMove tell this
        // component's own moves apart from outside ones.
        _transform.position = _cameraPosition = position;

        if (camera.orthographic)
        {
            camera.orthographicSize = CalculateOrthographicSize();
        }
        CalculateTargetScale();
    }

    private void UpdateDrag()
    {
        if (!PointerManager.HasClaimed(this))
        {
            return;
        }

        // On the press frame, the delta recorded at the press is used.
        var pointerDelta = (_pointerDownFrame == Time.frameCount) ? _pointerDownDelta : PointerManager.MouseDelta;

        if (pointerDelta == default)
        {
            return;
        }

        if (ModifierKeys.Alt)
        {
            if (ModifierKeys.Control)
            {
                DragToZoom(pointerDelta);
            }
            else
            {
                DragToOrbit(pointerDelta);
            }
        }
        else
        {
            DragToPan(Input.mousePosition, pointerDelta);
        }
    }

    // Calculate Orthographic Size when zoom is dampening
    private float CalculateOrthographicSize()
    {
        // Matches the half-height that a perspective camera sees at the current distance. For
        // example, a 60° fov at distance 10 gives about 5.77, with a floor of minOrthographicSize.
        float orthoSize = _currentDistance * Mathf.Tan((camera.fieldOfView * 0.5f) * Mathf.Deg2Rad);

        return Math.Max(minOrthographicSize, orthoSize);
    }

    #endregion

    #region Camera Manipulations

    private void HandleExternalMove()
    {
        var cameraPos = _transform.position;

        // When something else moved the camera, the pivot is placed again along the ray through
        // its cached screen point, at the same distance. Orbiting then continues around the same
        // screen spot.
        if (cameraPos != _cameraPosition)
        {
            var screenRay = camera.ScreenPointToRay(_targetScreenPosition);
            target.position = cameraPos + screenRay.direction * _currentDistance;
            OnTargetMoved();
        }
    }

    private void OnFocus(Bounds targetBounds)
    {
        _cameraPosition = _transform.position;
        target.position = targetBounds.center;
        OnTargetMoved();
    }

    private void DragToZoom(Vector2 pointerDelta)
    {
        // The step is proportional to the current distance, so zoom speed grows with distance.
        _desiredDistance -= pointerDelta.y / ScreenDPI.Value * zoomDragRate * Preferences.Zoom.Value * Mathf.Abs(_desiredDistance);
        _desiredDistance = Mathf.Max(minDistance, _desiredDistance);
    }

    public void DragToOrbit(Vector2 pointerDelta)
    {
        var scaledDelta = Vector2.Scale(pointerDelta, OrbitSensitivity);

        if (scaledDelta == default)
        {
            return;
        }

        var euler = _transform.eulerAngles;

        euler.x -= scaledDelta.y / ScreenDPI.Value; // Y and X are swapped because we're rotating around X and Y here, but visually rotating around Y and X in the UI.
        euler.y += scaledDelta.x / ScreenDPI.Value;

        // Pitch is wrapped to ±180 and then clamped to the limits, so the camera cannot flip over
        // the top.
        euler.x = ClampAngle(euler.x, yMinLimit, yMaxLimit);

        _transform.eulerAngles = euler;

        // We have rotated the camera, so now it's old direction position has changed, so we need to rotate the camera further
        // so that it aligns with where it was relative to the cached screen position.
        var targetRay = camera.ScreenPointToRay(_targetScreenPosition);
        var oldPointerDirectionPosition = targetRay.origin + targetRay.direction * _currentDistance;
        var positionFixed = _transform.position;
        var oldTargetPosition = target.position;
        positionFixed -= oldPointerDirectionPosition - oldTargetPosition;

        // Only the direction is updated here. LateUpdate places the camera from it at the current
        // distance.
        _directionFromTarget = (positionFixed - oldTargetPosition).normalized;
    }

    private void DragToPan(Vector2 pointerPosition, Vector2 pointerDelta)
    {
        // Camera Transform has been changed everywhere here, we do not need to call this.OnTargetMoved afterwards.

        // much simpler for ortho mode
        if (TryDragToPanOrthographic(pointerDelta))
        {
            return;
        }

        // targeted pan
        if (TryDragToPanTargeted(pointerPosition, pointerDelta))
        {
            return;
        }

        // fallback to an untargeted pan
        DragToPanUntargeted(pointerDelta);
    }

    private bool TryDragToPanOrthographic(Vector2 pointerDelta)
    {
        if (!camera.orthographic)
        {
            return false;
        }

        // Gives world units per pixel for an orthographic view. For example, size 5 at a height of
        // 1000 px gives 0.01 per pixel. The negative sign makes the scene follow the pointer.
        var newPointerDelta = (-2f * camera.orthographicSize / camera.pixelHeight) * pointerDelta;

        _transform.Translate(newPointerDelta, Space.Self);
        _cameraPosition = _transform.position;
        OnTargetMoved();
        return true;
    }

    private bool TryDragToPanTargeted(Vector2 pointerPosition, Vector2 pointerDelta)
    {
        if (!_pressWorldPosition.HasValue)
        {
            return false;
        }

        var cameraPosition = _transform.position;
        var cameraForward = _transform.forward;
        var pressWorldPosition = _pressWorldPosition.Value;

        // Keeps the pressed point under the pointer. Each pointer ray is extended to the plane
        // through the press point that faces the camera, and the camera moves by the difference
        // between the two hits.
        var toWorldPosition = cameraPosition - pressWorldPosition;

        var adjacentDistance = Vector3.Dot(cameraForward, toWorldPosition);

        var previousPointerDirection = camera.ScreenPointToRay(pointerPosition - pointerDelta).direction;
        var newPointerDirection = camera.ScreenPointToRay(pointerPosition).direction;

        float previousAngle = Vector3.Angle(cameraForward, previousPointerDirection) * Mathf.Deg2Rad;
        float newAngle = Vector3.Angle(cameraForward, newPointerDirection) * Mathf.Deg2Rad;

        Vector3 previousTranslation = previousPointerDirection * adjacentDistance / Mathf.Cos(previousAngle);
        Vector3 newTranslation = newPointerDirection * adjacentDistance / Mathf.Cos(newAngle);

        _transform.Translate(newTranslation - previousTranslation, Space.World);
        _cameraPosition = _transform.position;

        OnTargetMoved();
        return true;
    }

    private void DragToPanUntargeted(Vector2 pointerDelta)
    {
        // Pan speed grows with distance and shrinks with screen DPI, so a drag of one inch covers
        // a similar share of the view at any zoom.
        float speed = -panSpeed * _currentDistance / ScreenDPI.Value;

        if (ModifierKeys.Shift)
        {
            speed *= Preferences.Boost.Value;
        }

        _transform.Translate(pointerDelta * speed, Space.Self);
        _cameraPosition = _transform.position;

        OnTargetMoved();
    }

    private void ScrollToZoom()
    {
        if (PointerManager.HasNoPointersHovering || Input.GetMouseButton(2))
        {
            // Scroll zooming is skipped when no pointer is hovering the scene or while the middle mouse button is held.
            return;
        }

        float scroll = Input.mouseScrollDelta.y;
        if (scroll == 0)
        {
            return;
        }

        // Zoom towards the mouse pointer unless the control key is held, in which case the current target is kept.
        if (!ModifierKeys.Control)
        {
            TrySetTargetScreenPosition(Input.mousePosition);
        }

        if (ModifierKeys.Shift)
        {
            scroll *= Preferences.Boost.Value;
        }

        Zoom(scroll);
    }

    public void Zoom(float delta)
    {
        // Applies the delta in steps of at most one scroll unit, so a large delta compounds
        // multiplicatively. A delta of 2.5 applies factors for 1, 1 and 0.5. The distance is
        // clamped only after all steps.
        while (delta != 0)
        {
            float toApply = Mathf.Clamp(delta, -1, 1);
            delta -= toApply;
            _desiredDistance *= 1 + toApply * zoomScrollRate * (Preferences.Zoom.Value * ZoomModifier);
        }

        _desiredDistance = Mathf.Clamp(_desiredDistance, minDistance, maxDistance);
    }

    #endregion

    #region Screen Position

    private bool TryScreenToWorldPosition(Vector2 screenPosition, out Vector3 worldPosition)
    {
        var raycastHit = SceneRaycaster.RayCast(screenPosition, -5, null, false);

        if (raycastHit.IsValid)
        {
            worldPosition = raycastHit.Point;
            return true;
        }

        worldPosition = default;
        return false;
    }

    public bool TrySetTargetScreenPosition(Vector2 screenPosition)
    {
        if (!TryScreenToWorldPosition(screenPosition, out var worldPosition))
        {
            return false;
        }

        TargetWorldPosition = worldPosition;
        return true;
    }

    /// <summary>
    /// Moves the target object to the given world position.
    /// Has a similar effect as setting the screen position, but doesn't raycast from the screen, which may be slow.
    /// </summary>
    public Vector3 TargetWorldPosition
    {
        get
        {
            return target.position;
        }
        set
        {
            if (target != null)
            {
                target.position = value;
            }

            OnTargetMoved();
        }
    }

    #endregion

    #region Internals

    private void OnTargetMoved()
    {
        // The setter can run before Awake has cached the transform; this returns until then.
        if (_transform == null)
        {
            return;
        }

        var cameraPosition = _transform.position;
        var targetPosition = target.position;

        _directionFromTarget = cameraPosition - targetPosition;

        // This way we don't require transform.LookAt, which causes the camera to rebase, so it works even while another camera is rendering.
        _eulerFromTarget = MathUtilities.SafeLookRotation(_directionFromTarget).eulerAngles;	// SafeLookRotation handles a zero direction.

        ClampEulerFromTarget();

        // If it's orthographic, update the distance only if the current distance is zero.
        // Otherwise if it's perspective camera, update distance regardless.
        if (!camera.orthographic || _currentDistance == 0)
        {
            _currentDistance = _desiredDistance = _directionFromTarget.magnitude;
        }

        _directionFromTarget /= _currentDistance;

        _targetScreenPosition = camera.WorldToScreenPoint(targetPosition);
    }

    private void CalculateTargetScale()
    {
        // if orthographic, use orthographicSize to set the target scale. not exactly sure why this works best with 3x of orthographicSize
        // since _currentDistance would be equal to camera.orthographicSize, but that's what looks right to me so go with it.
        float targetScaleMultiplier = camera.orthographic ? camera.orthographicSize * 3 : _currentDistance;
        target.localScale = BaseTargetScale * targetScaleMultiplier;
    }

    private void ClampEulerFromTarget()
    {
        _eulerFromTarget.x = ClampAngle(_eulerFromTarget.x, yMinLimit, yMaxLimit);
    }
    
    /// <summary>
    /// Maps Unity's 0..360 euler angles into -180..180 so that clamping works. For example, 350
    /// becomes -10.
    /// </summary>
    private static float WrapAngle(float angle)
    {
        angle %= -360;
        if (angle < -180)
        {
            angle += 360;
        }
        else if (angle > 180)
        {
            angle -= 360;
        }

        return angle;
    }

    private static float ClampAngle(float angle, float min, float max)
    {
        angle = WrapAngle(angle);
        return Mathf.Clamp(angle, min, max);
    }

    public void SetTargetVisible(bool isVisible)
    {
        if (target == null)
        {
            return;
        }

        // The pivot marker is shown only while the component is enabled.
        target.gameObject.SetActive(isVisible && enabled);
    }

    /// <summary>
    /// Keeps the distance consistent with the new size, as the inverse of
    /// CalculateOrthographicSize. A zero fov falls back to using the size itself.
    /// </summary>
    public void SetOrthographicSize(float size)
    {
        size = Mathf.Max(minOrthographicSize, size);
        camera.orthographicSize = size;

        float FOVScalar = Mathf.Tan((camera.fieldOfView * 0.5f) * Mathf.Deg2Rad);

        if (FOVScalar != 0.0f)
        {
            _currentDistance = size / FOVScalar;
            _desiredDistance = _currentDistance;
        }
        else 
        {
            _currentDistance = size;
            _desiredDistance = size;
        }

        CalculateTargetScale();
    }

    #endregion

    #region IComponent

    string IComponent.name => name;

    GameObject IComponent.gameObject => gameObject;

    bool IComponent.enabled { get => enabled; set => enabled = value; }

    bool IComponent.TryGetComponent<T>(out T component) => TryGetComponent(out component);

    T IComponent.GetComponent<T>() => GetComponent<T>();

    T[] IComponent.GetComponents<T>() => GetComponents<T>();

    void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results) => GetComponentsInChildren(includeInactive, results);

    #endregion

    #region IHasTransform

    Transform IHasTransform.transform => transform;

    #endregion
}
