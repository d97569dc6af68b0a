/*
 * Items of type T are gathered from each drag over the scene drop zone, and the pointer is raycast
 * into the scene. While hovering, a placer is shown at the hit and the drag indicator is made
 * transparent. On Drop the placer is hidden, and the subclass decides through CanDrop and
 * HandleDrop. Dispose must run to detach from the drop zone.
 */
using VALVIDEX.Placement;
using VALVIDEX.UI;
using VALVIDEX.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using WinDocky;

/// <summary>
/// A class that listens to the scene drop zone and raycasts to show the placer. Add behaviors by overriding the virtual
/// members.
/// </summary>
public abstract class SceneDropZoneController<T> : IDisposable
{
    #region Properties
    public readonly SceneDropZoneControllerReferences References;
    #endregion Properties

    #region Constructors
    public SceneDropZoneController(SceneDropZoneControllerReferences references)
    {
        References = references;
        References.DropZone.HandleDragDrop += HandleDragDrop;
        References.DropZone.OnPointerExit += OnPointerExit;
    }
    #endregion Constructors

    #region Overrides
    protected abstract bool HandleDrop(IReadOnlyList<T> items, VBRaycastHit target);
    #endregion Overrides

    #region IDisposable Implementation
    public virtual void Dispose()
    {
        References.DropZone.HandleDragDrop -= HandleDragDrop;
        References.DropZone.OnPointerExit -= OnPointerExit;
    }
    #endregion IDisposable Implementation

    #region Private Methods
    /// <summary>
    /// Returns at once when the state is already Dragging or Dropped, so a state claimed earlier in
    /// the same event is left alone.
    /// </summary>
    private void HandleDragDrop(IReadOnlyList<object> dragging, Vector2 pointerPosition, ref DragDropState state)
    {
        if (state is DragDropState.Dragging or DragDropState.Dropped)
        {
            return;
        }

        // Pooled list that is released on every exit path below.
        var items = ObjectPool.AcquireList<T>();
        dragging.GatherProxies(items);

        if (items.Count == 0)
        {
            HidePlacer();
            items.Release();
            return;
        }

        var target = References.SceneRaycaster.RayCast(pointerPosition, -5);
        // A miss leaves the placer as it was instead of hiding it.
        if (!target.IsValid)
        {
            items.Release();
            return;
        }

        if (state != DragDropState.Drop)
        {
            if (!TryDrop(items, target))
            {
                HidePlacer();
                items.Release();
                return;
            }

            // Claims the hover, so the sender sees Dragging for the rest of this event.
            state = DragDropState.Dragging;

            var rotation = RotateIndicatorByNormal ? Quaternion.FromToRotation(Vector3.up, target.Normal) : Quaternion.identity;
            ArcGISScenePlaceProxy.Show(target.Point, rotation, target.Distance);

            // Subscribes once for each showing. HidePlacer removes both handlers, which keeps the
            // subscriptions paired.
            if (!IsShowingPlacer)
            {
                IsShowingPlacer = true;
                IDragIndicator.Instance.OnHide += OnHideDragIndicator;
                IDragIndicator.Instance.OnUpdate += OnUpdateDragIndicator;
            }
        }
        else
        {
            HidePlacer();

            // Only a drop that passes the feature gate, CanDrop and HandleDrop is marked Dropped.
            // The placer is hidden in either case.
            if (TryDrop(items, target) && HandleDrop(items, target))
            {
                state = DragDropState.Dropped;
            }
        }

        items.Release();
    }

    private bool TryDrop(IReadOnlyList<T> items, VBRaycastHit target)
    {
        // With Feature null the lifted comparison is false, so drops are allowed. Any level below
        // Full rejects them.
        if (Feature?.Level < FeatureLevel.Full)
        {
            return false;
        }

        return CanDrop(items, target);
    }

    /// <summary>
    /// Override to check if dropping is allowed.
    /// </summary>
    /// <returns>True to allow dragging, false to reject it. This is not called if <see cref="Feature"/>
    /// indicates a locked or collapsed mode.</returns>
    protected virtual bool CanDrop(IReadOnlyList<T> items, VBRaycastHit target)
    {
        return true;
    }
    #endregion Private Methods

    #region Placer
    public bool IsShowingPlacer { get; private set; } = false;
    protected virtual bool RotateIndicatorByNormal => false;

    private void HidePlacer()
    {
        if (IsShowingPlacer)
        {
            IsShowingPlacer = false;
            ArcGISScenePlaceProxy.Hide();
            IDragIndicator.Instance.OnHide -= OnHideDragIndicator;
            IDragIndicator.Instance.OnUpdate -= OnUpdateDragIndicator;
        }
    }

    private void OnPointerExit(UnityEngine.EventSystems.PointerEventData pointer)
    {
        HidePlacer();
    }

    private void OnHideDragIndicator(GameObject gameObject)
    {
        HidePlacer();
    }

    /// <summary>
    /// Makes the indicator fully transparent while the placer shows, leaving only the placer
    /// visible.
    /// </summary>
    private void OnUpdateDragIndicator(GameObject gameObject, Vector2 screenPosition, bool canDrop)
    {
        if (IsShowingPlacer)
        {
            var color = IDragIndicator.Instance.Color;
            color.a = 0;
            IDragIndicator.Instance.Color = color;
        }
    }
    #endregion Placer

    #region Feature
    /// <summary>
    /// Null by default, which leaves drops ungated.
    /// </summary>
    public virtual Feature Feature { get; } = null;
    #endregion Feature
}
