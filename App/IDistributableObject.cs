/*
 * Contract for a placed, resource-backed scene object that combines transform, mesh and selection
 * roles. It exposes its resource, model, animation controller and mount points. It records
 * transforms and dated keyframes, applies animation for a date and renders individual passes into
 * a command buffer.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using TELSANIA.Resources;

public interface IDistributableObject : IComponent, IHasTransform, IHasMesh,
  ITransformableObject, ISceneSelectable, ISelectable {
  event Action<IDistributableObject> OnRemoved;

  IResourceModel ResourceModel { get; }
  IAnimationController AnimationController { get; }
  ResourceInstance Resource { get; }
  VbTransform StoredTransform { get; }
  ResourceMountPointSet MountPoints { get; }
  DateTime CurrentDate { get; }

  void Initialize(ResourceInstance resource, IResourceModel resourceModel);
  void CaptureTransform(Vector3 position, Quaternion rotation);

  void CaptureKeyFrame(DateTime dateTime, string parentGuid,
    VbTransform? localTransform, float progress, out int instanceIndex,
    out KeyFrameSet.ChangeTracking changeTracking);

  void ApplyAnimation(DateTime dateTime, bool ignoreIfSameDate = false);

  void RenderPass(CommandBuffer commandBuffer, int passId);
  void Remove();
  void SetResource(ResourceInstance resource);

  /// <summary>
  /// A default implementation routes scene selection to the Resource instance rather than to the
  /// object itself.
  /// </summary>
  ISelectable ISceneSelectable.Selectable => Resource;
}
