/*
 * Turns the face colliders of a procedural polygon shape into handles the transform gizmo can
 * drag, and writes those drags back into the shape's positions and height. When the pointer target
 * or the face selection changes, each active collider is added to or removed from the gizmo and
 * highlighted, and the gizmo is locked to the axes that face may move along. When the gizmo
 * reports moved transforms, each one is matched to a collider index. The bottom and top faces
 * change the height and the base elevation. A side face moves the edge that starts at its index
 * minus two. One movement vector and one set of moved vertex indices are shared by all faces in a
 * single drag, so every face moves by the same offset and a shared corner moves only once.
 */
using System;
using System.Collections.Generic;
using RuntimeGizmos;
using UnityEngine;
using Object = UnityEngine.Object;

public class ShapeToolFaceSelectionView : ShapeToolSelectionView
{
    [field: SerializeField]
    public ProceduralPolygonShape ProceduralModel { get; private set; }
    [field: SerializeField]
    public Material SelectedFaceMaterial { get; private set; }
    [field: SerializeField]
    public Material HoverFaceMaterial { get; private set; }
    [field: SerializeField]
    public bool SidesOnlyMoveZ { get; private set; }

    public IShapeToolTarget PointerTarget => References.PointerTarget;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribes after base.OnEnable has already refreshed the view once; from then on, both
        // hover changes and face selection changes redraw the highlights.
        PointerTarget.Target.OnValueChanged += OnSelectionChanged;
        Selection.Faces.OnCollectionModified += OnSelectionChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PointerTarget.Target.OnValueChanged -= OnSelectionChanged;
        Selection.Faces.OnCollectionModified -= OnSelectionChanged;

        // Detaches all colliders, not only the active ones, so no face stays a gizmo target while
        // the view is off, then releases any axis lock.
        foreach (var collider in ProceduralModel.AllColliders)
        {
            TransformGizmo.RemoveTarget(collider.transform);
        }

        TransformGizmo.UnLock();
    }

    protected override void OnSelectionChanged()
    {
        var pointer = PointerTarget.Target.Value;
        // -1 matches no collider index, so nothing is drawn as hovered unless the pointer is over
        // a face.
        var hoverIndex = pointer.type == ShapeToolRaycastHit.TargetType.Face ? pointer.index : -1;
        var activeColliders = ProceduralModel.ActiveColliders;

        for (int i = 0; i < activeColliders.Count; i++)
        {
            var collider = activeColliders[i];

            var isSelected = Selection.Faces.Contains(i);
            var isHover = hoverIndex == i;

            TransformGizmo.AddOrRemoveTarget(collider.transform, isSelected);
            ShowSelected(collider, isSelected, isHover);

            if (!isSelected)
                continue;

            // Each LockTransformGizmo call replaces the previous lock, so with several faces
            // selected the lock for the highest selected index stands. Top and bottom faces move
            // only on Y; side faces move only on Z when SidesOnlyMoveZ is set, and otherwise on
            // all three axes.
            if (Selection.IsTopOrBottomFace(i))
            {
                LockTransformGizmo(AxisMask.Y);
            }
            else if (SidesOnlyMoveZ)
            {
                LockTransformGizmo(AxisMask.Z);
            }
            else
            {
                LockTransformGizmo(AxisMask.X | AxisMask.Y | AxisMask.Z);
            }
        }
    }

    /// <summary>
    /// The renderer and filter are added the first time a face is shown. Hover wins over selection
    /// when choosing the material. The filter gets the collider's own mesh, so the highlight has
    /// the same shape as the hit area. An unhighlighted face only has an existing renderer
    /// disabled.
    /// </summary>
    private void ShowSelected(MeshCollider collider, bool isSelected, bool isHover)
    {
        if (isSelected || isHover)
        {
            var renderer = collider.gameObject.GetOrAddComponent<MeshRenderer>();
            renderer.enabled = true;
            renderer.sharedMaterial = isHover ? HoverFaceMaterial : SelectedFaceMaterial;
            collider.gameObject.GetOrAddComponent<MeshFilter>().sharedMesh = collider.sharedMesh;
        }
        else if(collider.TryGetComponent(out MeshRenderer renderer))
        {
            renderer.enabled = false;
        }
    }

    private void LockTransformGizmo(AxisMask axis)
    {
        // Unlocks before locking, so each call starts from an unlocked gizmo.
        TransformGizmo.UnLock();
        TransformGizmo.Lock(TransformSpace.Local, TransformType.Move, TransformPivot.Pivot, CenterType.Solo, axis);
    }

    protected override void OnSelectionTransformed(List<Transform> selection)
    {
        // Face editing applies only to WorkZoneData with at least two positions; any other shape
        // ignores the drag.
        if (ShapeView.Shape is not WorkZoneData polygon || polygon.Positions is null || polygon.Positions.Count < 2)
            return;

        var anyMoved = false;
        // indices records vertices already moved in this drag, and movement stays null until the
        // first face computes it; the pooled set is returned after the loop.
        var indices = ObjectPool.AcquireSet<int>();
        Vector3? movement = null;

        foreach (var transform in selection)
        {
            if (TryGetIndexOf(transform, out var index))
            {
                anyMoved = true;
                OnFaceTransformed(polygon, transform, index, indices, ref movement);
            }
        }

        ObjectPool.Release(indices);

        // Listeners are notified once per drag, and only if some moved transform belonged to a
        // face collider.
        if (anyMoved)
        {
            ShapeView.InvokeOnShapeChanged();
        }
    }

    private bool TryGetIndexOf(Transform transform, out int index)
    {
        // Searches by reference, and the returned index is the collider's position in
        // AllColliders.
        var colliders = ProceduralModel.AllColliders;

        for (int i = 0; i < colliders.Count; i++)
        {
            if (colliders[i].transform == transform)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    private void OnFaceTransformed(WorkZoneData polygon, Transform transform, int index, HashSet<int> indices, ref Vector3? movement)
    {
        if (Selection.IsTopOrBottomFace(index))
        {
            OnTopBottomFaceTransformed(polygon, transform, index, ref movement);
        }
        else
        {
            // Side faces are numbered after the two cap faces, so subtracting 2 gives the index of
            // the edge's first vertex.
            OnSideFaceTransformed(polygon, transform, index - 2, indices, ref movement);
        }
    }

    private void OnTopBottomFaceTransformed(WorkZoneData polygon, Transform transform, int index, ref Vector3? movement)
    {
        var baseBounds = MeshBuilder.CalculateBounds(polygon.Positions).Value;
        var baseCenter = baseBounds.center;
        // faceY is the face's offset from the bounds centre of the base vertices. With a base at y
        // 0 and height 2, dragging the bottom to y 1 gives faceY 1, so the height becomes 1 and
        // every vertex rises by 1, which leaves the top where it was.
        var faceY = transform.localPosition.y - baseCenter.y;

        if (index == ShapeToolSelection.BottomIndex)
        {
            polygon.Height -= faceY;
        }
        else
        {
            // The top face does not move the base: its offset becomes the new height, and faceY is
            // cleared so no vertex shifts.
            polygon.Height = faceY;
            faceY = 0;
        }

        // Detect if the height has gone below zero
        if (polygon.Height < 0)
        {
            // Pulls both the vertex shift and the face back by the overshoot. For a base at 0 and
            // height 2, dragging the bottom to y 3 gives height -1, so faceY becomes 2, the face
            // is set to y 2 and the height to 0.
            faceY += polygon.Height;

            var localPosition = transform.localPosition;
            localPosition.y += polygon.Height;

            transform.localPosition = localPosition;

            polygon.Height = 0;
        }

        if(faceY != 0)
        {
            // Set the movement of all positions
            movement = new(0, faceY, 0);

            for (int j = 0; j < polygon.Positions.Count; j++)
            {
                polygon.Positions[j] += movement.Value;
            }
        }
    }

    protected virtual void OnSideFaceTransformed(WorkZoneData polygon, Transform transform, int index, HashSet<int> indices, ref Vector3? movement)
    {
        // The first side face fixes the movement and later faces reuse it. Both edge vertices pass
        // through the shared index set, so a corner between two selected sides is moved once.
        CalculateFaceMovement(polygon, transform, index, out var next, ref movement);

        MovePositionLooped(polygon.Positions, index, movement.Value, indices);
        MovePositionLooped(polygon.Positions, next, movement.Value, indices);
    }

    protected void CalculateFaceMovement(WorkZoneData polygon, Transform transform, int index, out int indexB, ref Vector3? movement)
    {
        // The edge's second vertex wraps to 0 after the last position.
        indexB = (index + 1) % polygon.Positions.Count;

        if (!movement.HasValue)
        {
            var positionA = polygon.Positions[index];
            var positionB = polygon.Positions[indexB];
            // The face centre is the edge midpoint raised by half the height. For vertices (0,0,0)
            // and (2,0,0) with height 2 it is (1,1,0), so a face transform at (1,1,3) gives a
            // movement of (0,0,3).
            var baseCenter = (positionA + positionB) * 0.5f;

            baseCenter.y += polygon.Height * 0.5f;

            movement = transform.localPosition - baseCenter;
        }
    }

    private void MovePositionLooped(List<Vector3> positions, int index, Vector3 movement, HashSet<int> indices)
    {
        // A loop stores its first vertex again at the end. The check runs before the move, so it
        // sees the unmodified ends; whichever end moves is copied to the other and marked, so that
        // one is not shifted again.
        var isSameEnds = positions.Count > 2 && positions[0] == positions[positions.Count - 1];
        MovePosition(positions, index, movement, indices);

        if (isSameEnds)
        {
            if (index == 0)
            {
                positions[positions.Count - 1] = positions[0];
                indices.Add(positions.Count - 1);
            }
            else if (index == positions.Count - 1)
            {
                positions[0] = positions[positions.Count - 1];
                indices.Add(0);
            }
        }
    }

    private void MovePosition(List<Vector3> positions, int index, Vector3 movement, HashSet<int> indices)
    {
        // Skips indices past the end and any vertex already moved in this drag, since HashSet.Add
        // returns false for a duplicate.
        if (index < positions.Count && indices.Add(index))
        {
            positions[index] += movement;
        }
    }
}
