/*
 * Ties a project object's renderers, addressed by index as instances, to entity ids, and drives
 * visibility and dithering for each instance. Setup builds two PrioritisedMaskSets sized by
 * InstanceCount. In the visibility set an instance shows only if every mask allows it; in the
 * dither set the highest-priority mask decides. Hide, Dither and the per-instance setters edit one
 * mask at a caller-chosen priority and, when it changes, queue UpdateInstances through DelayCall.
 * Subclasses supply the id conversions and how instances are shown and dithered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ModelLinker : ModelLinkerCommon, IModelLinker
{
    /// <summary>
    /// Static, so subscribers hear of every linker's changes; it carries the owning project object
    /// and is raised only by Hide, UnHide and SetInstancesShown when a visibility mask really
    /// changed, never for dither changes.
    /// </summary>
    public static event Action<IProjectObject> OnVisibilityChanged = (a) => { };
    public event Action<IReadOnlyList<int>> OnShowInstances = (a) => { };

    protected readonly IProjectObject ProjectObject;
    
    public abstract int InstanceCount { get; }
    public abstract int EntityCount { get; }
    
    protected abstract void DitherInstances(IReadOnlyList<int> instances);
    protected abstract void ShowInstances(IReadOnlyList<int> instances);

    public abstract bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds);

    public abstract int InstanceIdToEntityId(int instanceId);
    public abstract void InstanceIdsToEntityIds(IReadOnlyCollection<int> instanceIds, HashSet<int> entityIds);
    public abstract bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds);
    public abstract void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds);

    public IPrioritisedMaskSet DitherMaskSet { get; private set; }
    public IPrioritisedMaskSet VisibilityMaskSet { get; private set; }

    public ModelLinker(IProjectObject projectObject)
    {
        ProjectObject = projectObject;
    }

    public virtual SubObjectRenderFlags SubObjectRenderFlags => SubObjectRenderFlags.Dummy;
    
    public virtual IEnumerator Init(LoadPayload payload)
    {
        yield break;
    }
    
    protected void SetRenderersEnabled(bool enabled)
    {
        if (ProjectObject.IsNullOrDestroyed())
        {
            return;
        }

        foreach (var renderer in ProjectObject.Renderers)
        {
            renderer.enabled = enabled;
        }
    }

    /// <summary>
    /// Instance ids double as renderer indices: the pooled flag list is padded with false up to the
    /// renderer count, each listed instance is set true, and every renderer takes its flag, so
    /// unlisted renderers are disabled. With 4 renderers and instances [0, 2], renderers 1 and 3
    /// end disabled.
    /// </summary>
    protected void SetRenderersEnabled(IReadOnlyList<int> instances)
    {
        var renderers = ProjectObject.Renderers;

        var rendererEnabled = ObjectPool.AcquireList<bool>();
        while (rendererEnabled.Count < renderers.Length)
        {
            rendererEnabled.Add(false);
        }

        for (var i = 0; i < instances.Count; i++)
        {
            rendererEnabled[instances[i]] = true;
        }

        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = rendererEnabled[i];
        }

        ObjectPool.Release(rendererEnabled);
    }
    
    /// <summary>
    /// Maps the instance to its entity, then adds to instanceIds every instance the subclass maps
    /// back to that entity; whether any were found is not reported.
    /// </summary>
    public void GatherEntityInstances(int instanceId, HashSet<int> instanceIds)
    {
        var entityId = InstanceIdToEntityId(instanceId);
        TryConvertEntityIdToInstanceIds(entityId, instanceIds);
    }

    /// <summary>
    /// By default save and runtime instance ids are the same, so both conversions return a plain
    /// copy of the input.
    /// </summary>
    public virtual List<int> GetSaveInstanceIds(IReadOnlyCollection<int> runtimeCollection)
        => runtimeCollection.ToList();

    public virtual List<int> GetRuntimeInstanceIds(IReadOnlyCollection<int> saveCollection)
        => saveCollection.ToList();

    public virtual void IfcGuidsToInstanceIDs(HashSet<string> ifcGuidSet, ICollection<int> instanceIds) { }

    public virtual void Destroy() { }
    
    // public


    public void Setup()
    {
        // Must run once InstanceCount is known and before Hide, Dither, the setters or
        // IsInstanceVisible, which all use these sets. The all-false dither base leaves nothing
        // dithered until a higher priority is set; the all-true visibility base shows everything.
        var instanceCount = InstanceCount;

        DitherMaskSet = new PrioritisedMaskSet(true, instanceCount);
        // only the base mask (0) should apply on load
        DitherMaskSet.SetOn(0, false);

        VisibilityMaskSet = new PrioritisedMaskSet(false, instanceCount);
        // only the base mask (0) should apply on load
        VisibilityMaskSet.SetOn(0, true);
    }

    /// <summary>
    /// Puts an all-false visibility mask at this priority; since visibility masks are ANDed, every
    /// instance stays hidden while that mask remains.
    /// </summary>
    public void Hide(int priority)
    {
        if (VisibilityMaskSet.SetOn(priority, false))
        {
            OnVisibilityChanged(ProjectObject);

            DelayCall.AddUnique(UpdateInstances);
        }
    }

    public void UnHide(int priority)
    {
        if (VisibilityMaskSet.Remove(priority))
        {
            OnVisibilityChanged(ProjectObject);

            DelayCall.AddUnique(UpdateInstances);
        }
    }

    /// <summary>
    /// Puts an all-true dither mask at this priority; it decides dithering for all instances only
    /// while it is the highest priority present.
    /// </summary>
    public void Dither(int priority)
    {
        if (DitherMaskSet.SetOn(priority, true))
        {
            DelayCall.AddUnique(UpdateInstances);
        }
    }

    public void UnDither(int priority)
    {
        if (DitherMaskSet.Remove(priority))
        {
            DelayCall.AddUnique(UpdateInstances);
        }
    }

    public void SetInstancesDithered(int priority, IReadOnlyList<int> instances, bool dithered)
    {
        if (DitherMaskSet.SetInstancesOn(priority, instances, dithered))
        {
            DelayCall.AddUnique(UpdateInstances);
        }
    }

    /// <summary>
    /// The mask at this priority lists exactly the given instances as shown and the rest as hidden,
    /// or the reverse when shown is false. With 5 instances, SetInstancesShown(3, [1, 4], true)
    /// leaves only 1 and 4 visible, provided the other masks allow them.
    /// </summary>
    public void SetInstancesShown(int priority, IReadOnlyList<int> instances, bool shown)
    {
        if (VisibilityMaskSet.SetInstancesOn(priority, instances, shown))
        {
            OnVisibilityChanged(ProjectObject);

            DelayCall.AddUnique(UpdateInstances);
        }
    }

    public bool IsInstanceVisible(int instanceID)
        => VisibilityMaskSet.IsOn(instanceID);

    /// <summary>
    /// Acts only when UpdateInstances is found and removed from DelayCall.UniqueCalls, and then
    /// runs it at once; with nothing pending it does nothing.
    /// </summary>
    public virtual void ApplyImmediately()
    {
        // directly update IF its a pending delayed call
        if (DelayCall.UniqueCalls.Remove(UpdateInstances))
        {
            UpdateInstances();
        }
    }

    // private

    private void UpdateInstances()
    {
        if (ProjectObject == null)
        {
            return;
        }
        
        // Dithered instances are cut down to visible ones, so hidden instances never reach
        // DitherInstances: visible {0, 1, 2} with dither {1, 3} gives {1}. ShowInstances and
        // OnShowInstances get the visibility set's own list, which its next refresh clears and
        // refills.
        var visible = VisibilityMaskSet.GetOnInstances();

        var dithered = new HashSet<int>(DitherMaskSet.GetOnInstances());
        dithered.IntersectWith(visible);

        // dither the intersected instances
        // hide all others which are in the mask set
        ShowInstances(visible);
        OnShowInstances(visible);
        DitherInstances(dithered.ToList());
    }
}
