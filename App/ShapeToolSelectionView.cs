/*
 * Abstract base for the shape tool's selection views. It resolves the shared references, refreshes
 * the subclass when the shape changes while it is enabled, and sends gizmo translations to the
 * subclass only while it is enabled.
 */
using System.Collections.Generic;
using RuntimeGizmos;
using UnityEngine;
using Zenject;

public abstract class ShapeToolSelectionView : MonoBehaviour
{
    [field: SerializeField]
    public BasePathToolView ShapeView { get; private set; }

    public ShapeToolReferences References { get; private set; }
    public IShapeToolSelection Selection => References.Selection;
    public ITransformGizmo TransformGizmo => References.TransformGizmo;

    protected virtual void Awake()
    {
        // Unity calls Awake before OnEnable, so References is set when OnEnable reads
        // TransformGizmo. The shape subscription lasts until OnDestroy, across disable and enable.
        References = Injector.TryResolve<ShapeToolReferences>();
        ShapeView.OnShapeChanged += HandleShapeChanged;
    }

    protected virtual void OnDestroy()
    {
        ShapeView.OnShapeChanged -= HandleShapeChanged;
    }

    private void HandleShapeChanged()
    {
        // OnEnable refreshes on its own, so changes while disabled need no handling here.
        if (isActiveAndEnabled)
        {
            OnSelectionChanged();
        }
    }

    protected virtual void OnEnable()
    {
        TransformGizmo.OnSelectedTranslated += OnSelectionTransformed;
        OnSelectionChanged();
    }

    protected virtual void OnDisable()
    {
        TransformGizmo.OnSelectedTranslated -= OnSelectionTransformed;
    }

    /// <summary>
    /// Rebuilds highlights and gizmo targets from the current selection.
    /// </summary>
    protected abstract void OnSelectionChanged();

    /// <summary>
    /// Receives the transforms the gizmo moved, and writes their new positions back into the shape.
    /// </summary>
    protected abstract void OnSelectionTransformed(List<Transform> selection);
}
