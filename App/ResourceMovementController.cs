/*
 * Copies user moves of selected objects into the keyframe being edited. A transformed item counts
 * when it carries a distributable object that is also among the editor's selected objects. Its
 * world transform is converted to local space relative to that object's parent and stored in its
 * object info. The edit count goes up only when that changes the stored value.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Placement;
using UnityEngine;
using TELSANIA.Resources;

public class ResourceMovementController : IDisposable
{
    public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
    public readonly ITransformableController TransformableController;

    public ResourceMovementController(IResourceKeyframeEditor resourceKeyframeEditor, ITransformableController transformableController)
    {
        ResourceKeyframeEditor = resourceKeyframeEditor;
        TransformableController = transformableController;

        TransformableController.OnSelectedTransformed += OnSelectedTransformed;
    }

    public void Dispose()
    {
        TransformableController.OnSelectedTransformed -= OnSelectedTransformed;
    }

    void OnSelectedTransformed(IReadOnlyCollection<Transform> transformedItems)
    {
        if (!ResourceKeyframeEditor.TryGetTarget(out var keyframe))
            return; // no keyframe is being edited, exit

        foreach (var item in transformedItems)
        {
            // find a distributable object that was transformed
            if (item.TryGetComponent<IDistributableObject>(out var distributable))
            {
                // find the clone in the resource keyframe editor
                foreach (var objInfo in keyframe.SelectedObjects)
                {
                    if (objInfo.Object == distributable)
                    {
                        // find the local transform of the object
                        var transform = distributable.From();

                        // The conversion uses the object info's parent GUID and progress, with
                        // DateTime.MinValue as the date.
                        transform = Transformers.Instance.WorldToLocal(new ITransformer.ParametersWithGUID(objInfo.ParentGuid, transform, DateTime.MinValue, objInfo.Progress));

                        var oldLocalTransform = objInfo.LocalTransform;

                        // apply the new local transform to the object info
                        objInfo.LocalTransform = transform;

                        distributable.Transformed();

                        // Position is compared exactly and rotation within 0.0001, so a move that
                        // leaves both unchanged does not mark the keyframe modified.
                        if (objInfo.LocalTransform.Position != oldLocalTransform.Position || !objInfo.LocalTransform.Rotation.ApproximatelyEquals(oldLocalTransform.Rotation, 0.0001))
                        {
                            ResourceKeyframeEditor.KeyframeModificationCount.Value++;
                        }

                        // Each transformed object matches at most one object info.
                        break;
                    }
                }
            }
        }
    }
}
