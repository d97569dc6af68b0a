/*
 * Unity component that shows a shape held in an eventful value. It subscribes to that value and
 * rebuilds through the subclass's RebuildShape whenever it changes. The game object stays active
 * only while there is a shape and the rebuild succeeds. A second eventful flag switches the cached
 * child colliders off while the last point is temporary. Raycasting is left to subclasses, and the
 * IComponent members forward to Unity's own members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ShapeToolView : MonoBehaviour, IShapeToolView
{
    private EventfulValue<IShapeData> _shape;
    private EventfulValue<bool> _isLastPointTemporary;
    private Collider[] _colliders;

    /// <summary>
    /// Gives proximity distance per pixel on screen.
    /// </summary>
    public static float ScreenProximityMultiplier
    {
        get
        {
            // Orthographic cameras scale by the full view height (twice the orthographic size);
            // perspective cameras scale by the field of view. Both are multiplied by the DPI
            // ratio.
            var camera = Camera.main;
            var scaleX = ScreenDPI.Multiplier / Screen.dpi; // Convert from points (@96dpi) to physical pixels 
            return camera.orthographic
                ? 2f * camera.orthographicSize * scaleX
                : camera.fieldOfView * scaleX;
        }
    }

    public IShapeData Shape => _shape?.Value;
    public bool IsLastPointTemporary => _isLastPointTemporary;

    public event Action OnShapeChanged = delegate { };

    #region Unity
    protected virtual void Awake()
    {
        // Colliders are cached once here. OnLastPointTemporaryChanged toggles only these, so
        // colliders added later are not included.
        _colliders = GetComponentsInChildren<Collider>();

        // A view created without a shape starts hidden until SetShape supplies one.
        if (Shape == null)
        {
            gameObject.SetActive(false);
        }
    }
    #endregion

    public void SetShape(EventfulValue<IShapeData> shape, EventfulValue<bool> isLastPointTemporary)
    {
        transform.SetHPParent(default);
        SetShapeInternal(shape, isLastPointTemporary);
    }

    /// <summary>
    /// The old sources are unsubscribed before the new ones are stored, so swapping or clearing
    /// them leaves no stale handlers. Passing nulls simply detaches.
    /// </summary>
    private void SetShapeInternal(EventfulValue<IShapeData> shape, EventfulValue<bool> isLastPointTemporary)
    {
        // Unsubscribe from events
        if (_shape != null) _shape.OnValueChanged -= OnShapeChangedInternal;
        if (_isLastPointTemporary != null) _isLastPointTemporary.OnValueChanged -= OnLastPointTemporaryChanged;

        _shape = shape;
        _isLastPointTemporary = isLastPointTemporary;

        // Subscribe to events
        if (_shape != null) _shape.OnValueChanged += OnShapeChangedInternal;
        if (_isLastPointTemporary != null) _isLastPointTemporary.OnValueChanged += OnLastPointTemporaryChanged;

        // The refresh runs only while the Unity object compares non-null.
        if (this != null) OnShapeChangedInternal();
    }

    private void OnShapeChangedInternal()
    {
        var shape = Shape;
        // A null shape or a failed rebuild both hide the view.
        var active = shape != null && RebuildShape(shape);
        // The shape's transform is applied only for a successful rebuild, before the object is
        // activated.
        if (active) shape.VbTransform.Apply(transform, true);
        gameObject.SetActive(active);
        // Listeners are notified even when the view was hidden.
        OnShapeChanged();
    }

    protected abstract bool RebuildShape(IShapeData shape);

    /// <summary>
    /// Raising the change on the shared value refreshes this view and every other subscriber to it.
    /// </summary>
    public void InvokeOnShapeChanged()
    {
        _shape?.InvokeOnValueChanged();
    }

    private void OnLastPointTemporaryChanged()
    {
        // Colliders are off while the last point is temporary, so the point being placed cannot be
        // hit by raycasts.
        var enabled = !IsLastPointTemporary;
        foreach (var collider in _colliders)
        {
            collider.enabled = enabled;
        }
    }

    /// <summary>
    /// The base view targets nothing; subclasses supply hits.
    /// </summary>
    public virtual ShapeToolRaycastHit Raycast(Ray ray, int ignoreLastPoints)
    {
        return default;
    }

    /// <summary>
    /// Detaching on destroy removes this view's handlers from the shared values.
    /// </summary>
    protected virtual void OnDestroy()
    {
        SetShapeInternal(null, null);
    }

    /// <summary>
    /// Explicit interface members forward to the MonoBehaviour's own members.
    /// </summary>
    string IComponent.name => name;
    GameObject IComponent.gameObject => gameObject;
    bool IComponent.enabled { get => enabled; set => enabled = value; }
    bool IComponent.TryGetComponent<T>(out T component) => TryGetComponent(out component);
    T IComponent.GetComponent<T>() => GetComponent<T>();
    T[] IComponent.GetComponents<T>() => GetComponents<T>();
    void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results) => GetComponentsInChildren(includeInactive, results);
    Transform IHasTransform.transform => transform;
}
