/*
 * Holds the registry of clones per resource assignment, which the nested controller fills and
 * empties. It also animates clones at a given time, ordered so mount parents are processed before
 * their children. Before animating, every clone's current mount parent is refreshed from its
 * keyframe at that time. The set of clones to animate then grows to include mounted descendants
 * and is reordered parents-first. Handlers of CanApplyAnimation can veto animation for a clone;
 * vetoed clones only have their constraints reapplied.
 */
using System;
using System.Collections.Generic;
using Esri.HPFramework;
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using GLTFast;
using UnityEngine;
using TELSANIA.Resources;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Keeps track of clones of the given local object scattered around the map.
/// </summary>
public partial class DistributableObjects : IDistributableObjects
{
    /// <summary>
    /// Static, so it is shared by all instances. It holds the clones on the current parent chain,
    /// and each entry is removed as the recursion unwinds.
    /// </summary>
    private static readonly HashSet<IDistributableObject> RecursionGuard = new HashSet<IDistributableObject>();
    
    /// <summary>
    /// Events start with empty delegates so they can be raised without a null check.
    /// </summary>
    public event IDistributableObjects.CanApplyAnimationDelegate CanApplyAnimation = delegate { };
    public event Action<HashSet<IDistributableObject>> OnAnimationsApplied = delegate { };
    public event Action OnReScatter = delegate { };
    public event Action<ResourceTaskAssignment> OnRevertingClones = delegate { };

    private readonly EventfulHashSet<IDistributableObject> AllClones = new EventfulHashSet<IDistributableObject>();
    private readonly Dictionary<ResourceTaskAssignment, List<IDistributableObject>> AssignmentsToClones = new Dictionary<ResourceTaskAssignment, List<IDistributableObject>>();

    IReadOnlyEventfulHashSet<IDistributableObject> IDistributableObjects.AllObjects => this.AllClones;

    /// <summary>
    /// Revert the distributable objects to the state they might've been in at the given time.
    /// Call before starting to animate multiple items at once.
    /// </summary>
    /// <param name="dateTime">The time to revert the clone to.</param>
    /// <param name="assignment">The assignment of the clones to revert.</param>
    public void RevertClones(DateTime dateTime, ResourceTaskAssignment assignment)
    {
        this.OnRevertingClones(assignment);
        // The result is ignored. With no clones the list is null, and ApplyAnimations still
        // refreshes parents and raises OnAnimationsApplied with an empty set.
        this.TryGetClones(assignment, out List<IDistributableObject> clones);
        this.ApplyAnimations(dateTime, clones);
    }

    public bool TryGetClones(ResourceTaskAssignment assignment, out List<IDistributableObject> clones)
    {
        if (assignment == null)
        {
            clones = null;
            return false;
        }

        // An existing but empty list counts as having no clones.
        return this.AssignmentsToClones.TryGetValue(assignment, out clones) && clones.Count > 0;
    }
    
    public void ApplyAnimations(DateTime dateTime, IEnumerable<IDistributableObject> clones)
    {
        // Parents for every clone are refreshed before ordering, so the hierarchy matches the
        // requested time.
        this.RefreshHierarchy(dateTime);
        
        HashSet<IDistributableObject> sorted = ObjectPool.AcquireSet<IDistributableObject>();
        this.GatherSortedHierarchy(clones, sorted);
        foreach (IDistributableObject clone in sorted)
        {
            bool canApplyAnimation = true;
            // Handlers can only veto. The controller sets false while the assignment has unapplied
            // keyframe edits.
            this.CanApplyAnimation(clone, ref canApplyAnimation);
            
            if (canApplyAnimation)
            {
                clone.ApplyAnimation(dateTime, false);
            }
            else
            {
                clone.AnimationController?.ApplyConstraints();   
            }
        }
        this.OnAnimationsApplied(sorted);
        ObjectPool.Release(sorted);
    }

    private void RefreshHierarchy(DateTime dateTime)
    {
        foreach (IDistributableObject clone in this.AllClones)
        {
            clone.MountPoints.CurrentParent = FindParent(dateTime, clone);
        }
    }
    
    public static ResourceMountPoint FindParent(DateTime dateTime, IDistributableObject distributableObject)
    {
        // Returns null when there are no keyframes, no keyframe at or before the time, no
        // transformer for the parent guid, or the transformer is not a mount point.
        if (!ObjectDistribution.TryGetKeyFrames(distributableObject, out KeyFrameSet keyFrames)) return null;

        if (!keyFrames.TryGetAtOrBefore(dateTime, out ResourceKeyFrame keyFrame)) return null;

        string parentGuid = keyFrames.GetParentGuid(keyFrame.ParentIndex);

        if (!Transformers.Instance.TryGet(parentGuid, out ITransformer transformer)) return null;

        return transformer as ResourceMountPoint;
    }

    //----------------------------------------------------------------------------------------------

    private void GatherSortedHierarchy(IEnumerable<IDistributableObject> clones, HashSet<IDistributableObject> sorted)
    {
        if (clones == null) return;
        
        HashSet<IDistributableObject> children = ObjectPool.AcquireSet<IDistributableObject>();
        foreach (IDistributableObject clone in clones)
        {
            // Expands the requested clones to all mounted descendants first, then orders the whole
            // group parents-first.
            AddChildrenRecursively(clone, children);
        }
        foreach (IDistributableObject child in children)
        {
            AddParentRecursively(child, children, sorted);
        }
        ObjectPool.Release(children);
    }

    /// <summary>
    /// Add to children list, ensuring the added parent is a distributable object with animation keyframes.
    /// Recursively adds other mounted children.
    /// </summary>
    private static void AddChildrenRecursively(IDistributableObject parent, HashSet<IDistributableObject> children)
    {
        // Only keyframed objects join. A failed Add stops revisits and cycles among children.
        if (parent?.Resource?.KeyFrames == null) return;
        if (!children.Add(parent)) return;
        
        if (parent.MountPoints.IsNullOrEmpty()) return;
        
        foreach (ResourceMountPoint mountPoint in parent.MountPoints.Values)
        {
            if (mountPoint.CurrentChildren.Count == 0) continue;
            
            foreach (IDistributableObject child in mountPoint.CurrentChildren) 
                AddChildrenRecursively(child, children);
        }
    }
    
    /// <summary>
    /// Find the current parents of the child, recursively adding all decendants in 
    /// the correct order, so the foremost parents are added first.
    /// </summary>
    private static void AddParentRecursively(
        IDistributableObject child, 
        HashSet<IDistributableObject> ifContains, 
        HashSet<IDistributableObject> addTo)
    {
        // A clone already on the current chain returns at once, so a cycle of mount parents cannot
        // recurse forever.
        if (child.IsNullOrDestroyed() 
            || !RecursionGuard.Add(child)) return;

        IDistributableObject parent = child.MountPoints?.CurrentParent?.Owner;
        
        // Parents outside the gathered group are not added, so only clones being animated are
        // ordered.
        if (parent != null 
            && ifContains.Contains(parent))
        {
            AddParentRecursively(parent, ifContains, addTo);
        }
        
        addTo.Add(child);
        RecursionGuard.Remove(child);
    }
}
