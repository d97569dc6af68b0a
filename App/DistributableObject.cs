/*
 * Binds a scene object to a ResourceInstance. Initialize collects the renderers, gives them
 * per-object material clones, then links the resource. The first link gathers mount points and
 * constraints and sets up animation, while later links only refresh them. ApplyAnimation
 * interpolates the resource's key frames at a date, or falls back to a default key frame, and
 * applies the transform and animation state. CaptureKeyFrame builds an edited copy of the key
 * frame set for the caller to commit. Remove raises OnRemoved and destroys the object, and
 * OnDestroy unlinks the resource and frees the mount points and the cloned materials.
 */
using VALVIDEX.Utility;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using TELSANIA.Resources;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class DistributableObject : MonoBehaviour, IDistributableObject
{
    /// <summary>
    /// Set on the first non-null resource; later resources reuse the gathered mount points and
    /// animation controller.
    /// </summary>
    private bool _hasInitializedResource;
    /// <summary>
    /// Static map from source material to clone, emptied after each object's pass, so it only makes
    /// renderers of one object that share a material share one clone.
    /// </summary>
    private static readonly Dictionary<Material, Material> MaterialClones = new Dictionary<Material, Material>();

    public Feature Feature => Features.ProjectResources;

    public Renderer[] Renderers { get; private set; }
    public IResourceModel ResourceModel { get; private set; }
    public IAnimationController AnimationController { get; private set; }
    public ResourceInstance Resource { get; private set; }
    public VbTransform StoredTransform { get; private set; }
    public ResourceMountPointSet MountPoints { get; private set; }
    public DateTime CurrentDate { get; private set; }
    public string SelectableName => Resource.SelectableName;
    public string SelectableType => Resource.SelectableType;
    public event Action<IDistributableObject> OnRemoved = (a) => { };
    /// <summary>
    /// Used when the resource has no key frame for a date; its transform comes from
    /// CaptureTransform and its animation keys from the default clip values.
    /// </summary>
    private ResourceKeyFrame _defaultKeyFrame = ResourceKeyFrame.Default;
    /// <summary>
    /// Owns the cloned materials; they are destroyed in OnDestroy.
    /// </summary>
    private readonly List<Material> Materials = new();

    public void Initialize(ResourceInstance resource, IResourceModel resourceModel)
    {
        ResourceModel = resourceModel;
        // Renderers must be gathered before CloneMaterials walks them, and the resource is linked
        // last.
        Renderers = GetComponentsInChildren<Renderer>();
        CloneMaterials();
        SetResource(resource);
    }

    public void SetResource(ResourceInstance resource)
    {
        // Unhooks the previous resource so it no longer points here or removes this object when it
        // is removed.
        if (Resource != null) // Unset the old
        {
            Resource.DistributableObject = null;
            Resource.OnRemoved -= OnResourceRemoved;
        }

        Resource = resource;
        // A null resource leaves the object unlinked.
        if (Resource == null)
            return;

        Resource.DistributableObject = this;
        Resource.OnRemoved += OnResourceRemoved;

        if (!_hasInitializedResource)
        {
            _hasInitializedResource = true;
            ResourceSpecialObjects.Gather(this, out var mountPoints, out var constraints);
            MountPoints = mountPoints;
            TrySetupAnimation(constraints);
        }
        else
        {
            // Relinking keeps the existing mount points and controller, only refreshing their guid
            // and resetting animation.
            MountPoints?.UpdateGuid();
            AnimationController?.Reset();
        }
    }

    private void OnResourceRemoved(ResourceInstance resource)
    {
        Remove();
    }

    protected virtual void OnDestroy()
    {
        // Only unlinks when the resource still points here, since another object may have taken it
        // over.
        if (Resource != null && Resource.DistributableObject == this)
        {
            Resource.DistributableObject = null;
            Resource.OnRemoved -= OnResourceRemoved;
        }

        if (MountPoints != null)
        {
            MountPoints.Dispose();
            MountPoints = null;
        }

        Materials.DestroyAllAndClear(); // Destroy cloned materials
    }

    private void CloneMaterials() // Find all renderers and clone their materials to keep them separate from the library version
    {
        foreach (var renderer in Renderers)
            CloneMaterials(renderer);

        // Cleared so the static map keeps no materials between objects.
        MaterialClones.Clear();
    }

    private void CloneMaterials(Renderer renderer)
    {
        // sharedMaterials returns a copy of the array, so the edited array must be assigned back
        // below.
        var materials = renderer.sharedMaterials;
        for (var i = 0; i < materials.Length; i++)
        {
            var material = materials[i];
            // Empty slots stay empty.
            if (material == null) continue;

            if (!MaterialClones.TryGetValue(material, out var clone))
            {
                clone = Instantiate(material); // Clone material
                // Only the clone gets the keyword; the source material is untouched.
                clone.SetKeyword("_IS_RESOURCE", true);
                Materials.Add(clone);
                MaterialClones.Add(material, clone);
            }

            materials[i] = clone;
        }

        renderer.sharedMaterials = materials;
    }

    public void CaptureTransform(Vector3 position, Quaternion rotation)
    {
        StoredTransform = VbTransformExtensions.From(position, rotation);
        // This transform is what ApplyAnimation shows when no key frame applies.
        _defaultKeyFrame.InterpolatedTransform = StoredTransform;
    }

    private void TrySetupAnimation(ResourceConstraintSet constraints)
    {
        var animation = GetComponentInChildren<Animation>();
        if (animation != null)
        {
            AnimationController = new AnimationController(animation, ResourceModel?.ResourceData, constraints);
            _defaultKeyFrame.AnimationKeys = AnimationController.DefaultClipValues; // Save the current clips in case they get changed and need to be set back
        }
    }

    /// <summary>
    /// Leaves Resource.KeyFrames untouched: the new frame goes into a clone (or a new empty set)
    /// wrapped in change tracking that the caller commits. The local transform is used when given,
    /// otherwise the object's current transform.
    /// </summary>
    public void CaptureKeyFrame(DateTime dateTime, string? parentGuid, VbTransform? localTransform, float progress,
        out int instanceIndex, out KeyFrameSet.ChangeTracking changeTracking)
    {
        instanceIndex = Resource.Index;
        changeTracking = Resource.KeyFrames == null
            ? new KeyFrameSet.ChangeTracking(new KeyFrameSet())
            : new KeyFrameSet.ChangeTracking(Resource.KeyFrames.Clone());

        var keyTransform = localTransform ?? transform.From();
        var values = AnimationController?.GetFirstLayerClipValues();

        // NaN progress means it must be derived: with a known parent transformer it is the
        // parent's closest progress to the world position, otherwise the key frame is detached and
        // progress is 0.
        if (float.IsNaN(progress))
        {
            if (parentGuid != null && Transformers.Instance.TryGet(parentGuid, out var parent))
            {
                var posWorld = localTransform != null ? localTransform.Value.Position.ToWorldPosition() : transform.position;
                progress = parent.GetClosestProgress(posWorld.ToVbVector3());
            }
            else
            {
                parentGuid = null;
                progress = 0;
            }
        }

        // A parent guid that no transformer resolves is dropped, so the frame is stored without a
        // parent.
        if (parentGuid != null && !Transformers.Instance.TryGet(parentGuid, out var _))
            parentGuid = null;

        var keyFrame = new ResourceKeyFrame(dateTime, true, keyTransform, values, -1, progress);
        changeTracking.KeyFrameSet.AddOrSet(keyFrame, parentGuid, localTransform != null);
    }

    public void ApplyAnimation(DateTime dateTime, bool ignoreIfSameDate = false)
    {
        // ApplyAnimationsRecursive passes true so objects already at the date are not applied
        // again.
        if (ignoreIfSameDate && CurrentDate == dateTime)
            return;

        CurrentDate = dateTime;

        var keyFrameSet = Resource.KeyFrames;
        KeyFrameSet.InterpolatedKeyFrame interpolated = default;
        // With no key frame set or no frame at the date, hasKeyFrame is false and the default key
        // frame is used.
        var hasKeyFrame = keyFrameSet != null && keyFrameSet.TryGetInterpolatedKeyFrame(dateTime, out interpolated);
        if (!hasKeyFrame)
            interpolated.keyFrame = _defaultKeyFrame;

        ApplyKeyFrame(hasKeyFrame, interpolated);
    }

    /// <summary>
    /// Without a key frame the stored transform is applied directly, which matches the default key
    /// frame's transform after CaptureTransform.
    /// </summary>
    private void ApplyKeyFrame(bool hasKeyFrame, KeyFrameSet.InterpolatedKeyFrame interpolated)
    {
        (hasKeyFrame ? interpolated.keyFrame.InterpolatedTransform : StoredTransform).Apply(transform);

        if (AnimationController != null)
        {
            // Only people resources with interpolation keys blend the before and after keys by t;
            // otherwise a single key set is applied, that of the key frame or the default clip
            // values.
            if (hasKeyFrame && Resource.Assignment.Resource.IsPeople && interpolated.HasInterpolationKeys)
                AnimationController.SetAnimationState(interpolated.beforeKeys, interpolated.afterKeys, (float)interpolated.t);
            else
                AnimationController.SetAnimationState(
                    hasKeyFrame && interpolated.keyFrame.AnimationKeys != null
                        ? interpolated.keyFrame.AnimationKeys
                        : AnimationController.DefaultClipValues);
        }

        // Listeners are notified after both transform and animation are applied.
        TransformableUtils.Transformed(this);
    }

    public void RenderPass(CommandBuffer commandBuffer, int passId)
    {
        foreach (var renderer in Renderers)
            renderer.RenderPassForAllSubmeshes(commandBuffer, passId);
    }

    public void Remove()
    {
        OnRemoved.Invoke(this);
        // Skips Destroy when the Unity object is already destroyed.
        if (this != null)
            Destroy(gameObject);
    }

    /// <summary>
    /// Explicit interface members forward to the MonoBehaviour's own members.
    /// </summary>
    string IComponent.name => name;
    GameObject IComponent.gameObject => gameObject;

    bool IComponent.enabled
    {
        get => enabled;
        set => enabled = value;
    }

    bool IComponent.TryGetComponent<T>(out T component) => TryGetComponent(out component);

    T IComponent.GetComponent<T>() => GetComponent<T>();
    T[] IComponent.GetComponents<T>() => GetComponents<T>();
    void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results) =>
        GetComponentsInChildren(includeInactive, results);

    Transform IHasTransform.transform => transform;

    void ITransformableObject.BeginTransforming()
    {
    }

    /// <summary>
    /// Constraints are reapplied on every transform step and once more when transforming ends.
    /// </summary>
    void ITransformableObject.EndTransforming() =>
        AnimationController?.ApplyConstraints();

    void ITransformableObject.OnTransformed() =>
        AnimationController?.ApplyConstraints();

    /// <summary>
    /// With no custom hit test, IsHitVisible is not expected to be called, and it throws.
    /// </summary>
    bool ISceneSelectable.HasCustomHitTest => false;

    bool ISceneSelectable.IsHitVisible(ref VBRaycastHit hit)
    {
        throw new NotSupportedException();
    }
}
