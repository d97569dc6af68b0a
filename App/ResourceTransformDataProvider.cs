/*
 * Feeds the transform inspector with the objects selected in the resource keyframe editor's
 * current target, and writes inspector edits back into that keyframe. While a non-empty selection
 * is provided, Refresh is subscribed to the timeline's current date-time so the panel updates as
 * time moves. The _hasRegisteredRefresh flag keeps that subscription single, and lets an empty
 * selection or Dispose remove it. Each apply override lets the base move the objects, then
 * captures each selected object's transform and increments the keyframe modification count.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Placement;
using Lorsania.Builder;

public class ResourceTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider, IDisposable
{
    public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
    public readonly IProjectTimeline ProjectTimeline;
    /// <summary>
    /// True only while Refresh is attached to CurrentDateTime.OnValueChanged, so the handler is
    /// added at most once however often the selection is provided.
    /// </summary>
    bool _hasRegisteredRefresh;

    public override Feature Feature => Features.ProjectResources;

    public ResourceTransformDataProvider(ITransformableController transformableController, IResourceKeyframeEditor resourceKeyframeEditor, IProjectTimeline projectTimeline) : base(transformableController)
    {
        ResourceKeyframeEditor = resourceKeyframeEditor;
        ProjectTimeline = projectTimeline;
    }

    public void Dispose()
    {
        if (_hasRegisteredRefresh)
        {
            ProjectTimeline.CurrentDateTime.OnValueChanged -= Refresh;
        }
    }

    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        if (!ResourceKeyframeEditor.TryGetTarget(out var target) || target.SelectedObjects.Count == 0)
        {
            transformables = null;

            // A missing target or an empty selection drops the timeline subscription, so later
            // time changes do not refresh a panel this provider no longer fills.
            if (_hasRegisteredRefresh)
            {
                _hasRegisteredRefresh = false;
                ProjectTimeline.CurrentDateTime.OnValueChanged -= Refresh;
            }

            return false;
        }

        var list = new List<ITransformableObject>(target.SelectedObjects.Count);

        foreach (var gameObject in target.SelectedObjects)
        {
            list.Add(gameObject.Object);
        }

        transformables = list;

        if (!_hasRegisteredRefresh)
        {
            _hasRegisteredRefresh = true;
            ProjectTimeline.CurrentDateTime.OnValueChanged += Refresh;
        }

        return true;
    }

    public override void ApplyPosition(TransformInspectorValue pos)
    {
        // Without a keyframe target nothing is moved and the modification count is left unchanged.
        if (!ResourceKeyframeEditor.TryGetTarget(out var keyframe))
        {
            return;
        }

        base.ApplyPosition(pos);

        foreach (var objectInfo in keyframe.SelectedObjects)
        {
            // Captured after base.ApplyPosition, so the keyframe records the moved transform; the
            // increment below then announces the change.
            objectInfo.CaptureTransform(false);
        }

        ResourceKeyframeEditor.KeyframeModificationCount.Value++;
    }

    public override void ApplyRotation(TransformInspectorValue rot)
    {
        if (!ResourceKeyframeEditor.TryGetTarget(out var keyframe))
        {
            return;
        }

        base.ApplyRotation(rot);

        foreach (var objectInfo in keyframe.SelectedObjects)
        {
            objectInfo.CaptureTransform(false);
        }

        ResourceKeyframeEditor.KeyframeModificationCount.Value++;
    }

    public override void ApplyPositionAndRotation(TransformInspectorValue pos, TransformInspectorValue rot)
    {
        if (!ResourceKeyframeEditor.TryGetTarget(out var keyframe))
        {
            return;
        }

        base.ApplyPositionAndRotation(pos, rot);

        foreach (var objectInfo in keyframe.SelectedObjects)
        {
            objectInfo.CaptureTransform(false);
        }

        ResourceKeyframeEditor.KeyframeModificationCount.Value++;
    }
}
