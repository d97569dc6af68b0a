/*
 * An annotation data record that also acts as a selectable, transformable scene item. It hands
 * renderers, colliders and transform to the linked IAnnotationObject and returns empty or null
 * when that object is missing or destroyed. Preview, apply, task-set, reset and removal events are
 * exposed with Invoke helpers. When a transform ends, it reads the scene object's positions and
 * sends them through the annotation data controller. On success it registers an undo entry; on
 * failure it re-runs the transformed notification.
 */
using System;
using System.Collections.Generic;
using Lorsania;
using Quanovia.Runtime.Common;
using UnityEngine;

public class AnnotationPC : AnnotationData, ISelectable, IHasMesh, ITransformableObject, IHasTransform
{
    /// <summary>
    /// These bounds are not enforced in this class.
    /// </summary>
    public const int FontSizeMin = 1;
    public const int FontSizeMax = 100;

    public string SelectableName => title;
    public string SelectableType => "Annotation";
    public Feature Feature => Features.Annotations;

    public IAnnotationObject Object { get; set; }

    public Renderer[] Renderers => Object.IsNullOrDestroyed() ? Array.Empty<Renderer>() : Object.Renderers;
    public Collider[] Colliders => Object.IsNullOrDestroyed() ? Array.Empty<Collider>() : Object.Colliders;
    public Transform transform => Object.IsNullOrDestroyed() ? null : Object.Transform;

    public event Action<AnnotationPC, AnnotationPC> OnPreview = (a, b) => { };
    public void InvokeOnPreview(AnnotationPC payload) => OnPreview?.Invoke(this, payload);

    public event Action<AnnotationPC, AnnotationPC> OnApply = (a, b) => { };
    public void InvokeOnApply(AnnotationPC payload) => OnApply?.Invoke(this, payload);

    public event Action<AnnotationPC, HashSet<int>> OnSetTasks = (a, b) => { };
    public void InvokeOnSetTasks(HashSet<int> newTaskIds) => OnSetTasks(this, newTaskIds);

    public event Action<AnnotationPC> OnReset = (a) => { };
    public void InvokeOnReset() => OnReset?.Invoke(this);

    public event Action<AnnotationPC> OnRemove = (a) => { };
    public void InvokeOnRemove() => OnRemove?.Invoke(this);

    /// <summary>
    /// Copies the identity, text, style and timestamp only; taskIds, anchorPos and boardOffset are
    /// left as they are.
    /// </summary>
    public void CopyFrom(AnnotationPC copyFrom)
    {
        guid = copyFrom.guid;
        title = copyFrom.title;
        description = copyFrom.description;
        color = copyFrom.color;
        fontSize = copyFrom.fontSize;
        isScreenspace = copyFrom.isScreenspace;
        updatedDate = copyFrom.updatedDate;
    }

    void ITransformableObject.BeginTransforming()
    {
    }

    /// <summary>
    /// The board offset is the panel's world position minus the anchor position. An anchor at (0,
    /// 0, 0) with a panel at (0, 10, 0) gives (0, 10, 0). undoData holds those same values.
    /// </summary>
    void ITransformableObject.EndTransforming()
    {
        if (Object.IsNullOrDestroyed()) return;

        var localAnchorPos = Object.GetPosition();
        var worldPanelPos = Object.PanelTransform.position;
        var anchorPos = localAnchorPos.ToVbPosition();
        var boardOffset = (worldPanelPos - localAnchorPos).ToVbVector3();

        var undoData = new AnnotationTransformData(anchorPos: anchorPos, boardOffset: boardOffset);
        var annotationDataController = Injector.Resolve<IAnnotationDataController>();
        var undoRedoGroup = IUndoRedoGroup.Current; // Use the current group at the start of the transform.
        annotationDataController.Transform(guid, anchorPos: anchorPos, panelOffset: boardOffset, (result) =>
        {
            var typedEvent = new TypedEvent<AnnotationTransformData>(result);
            var undoRedo = Injector.Resolve<IUndoRedoEventSourcedController>();
            undoRedo.RegisterEvent(typedEvent, undoData, undoRedoGroup);
        }, () =>
        {
            // On failure this calls the same notification OnTransform uses, with the stored anchor
            // and offset unchanged.
            TransformableUtils.Transformed(this);
        });
    }

    void ITransformableObject.OnTransformed()
    {
        if (Object.IsNullOrDestroyed()) return;

        Object.UpdatePosition();
    }
}
