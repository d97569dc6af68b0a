/*
 * Lets each vertex of a path be dragged with the transform gizmo. When the point selection or the
 * shape changes, every active point view is recoloured and added to or removed from the gizmo.
 * When the gizmo moves them, their local positions are written into the shape's positions at the
 * same index, and listeners are notified once.
 */
using System.Collections.Generic;
using RuntimeGizmos;
using UnityEngine;

public class ShapeToolPointSelectionView : ShapeToolSelectionView
{
    protected override void OnEnable()
    {
        base.OnEnable();

        Selection.Points.OnCollectionModified += OnSelectionChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Selection.Points.OnCollectionModified -= OnSelectionChanged;

        // Removes every active point view from the gizmo, so none stays draggable while the view
        // is off.
        foreach(var pointView in ShapeView.ActivePointViews)
        {
            TransformGizmo.RemoveTarget(pointView.transform);
        }
    }

    protected override void OnSelectionChanged()
    {
        var activeViews = ShapeView.ActivePointViews;

        for (int i = 0; i < activeViews.Count; i++)
        {
            var pointView = activeViews[i];
            var isSelected = Selection.Points.Contains(i);

            pointView.SetMode(isSelected ? ShapeToolPointView.Mode.Selected : ShapeToolPointView.Mode.Normal);
            TransformGizmo.AddOrRemoveTarget(pointView.transform, isSelected);

            if (isSelected)
            {
                // Selected points move without an axis lock.
                TransformGizmo.UnLock();
            }
        }
    }

    protected override void OnSelectionTransformed(List<Transform> selection)
    {
        bool anyMoved = false;
        var positions = ShapeView.Shape.Positions;
        // Equal first and last positions mark a closed path. Moving point 0 also moves the
        // duplicate end so the loop stays closed; the check is made once, before any point moves.
        bool sameEnds = positions[0] == positions[positions.Count - 1];

        foreach (var transform in selection)
        {
            if (TryGetIndexOf(transform, out var index))
            {
                var localPosition = transform.localPosition;
                positions[index] = localPosition;

                if (index == 0 && sameEnds)
                {
                    positions[positions.Count - 1] = localPosition;
                }

                anyMoved = true;
            }
        }

        if (anyMoved)
        {
            ShapeView.InvokeOnShapeChanged();
        }
    }

    private bool TryGetIndexOf(Transform transform, out int index)
    {
        // The index of a point view in ActivePointViews is the index of its position in the shape.
        var activeViews = ShapeView.ActivePointViews;

        for (int i = 0; i < activeViews.Count; i++)
        {
            if (activeViews[i].transform == transform)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }
}
