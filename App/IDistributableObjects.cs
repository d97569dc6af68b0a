/*
 * Tracks distributable objects and their clones for each resource task assignment. It applies
 * animations at a given time and reverts clones.
 */
using VALVIDEX.Controller;
using System.Collections.Generic;

public interface IDistributableObjects {
   /// <summary>
   /// Subscribers can block animation for a single target through CanApplyAnimation.
   /// </summary>
   event CanApplyAnimationDelegate CanApplyAnimation;
   /// <summary>
   /// Listeners also hear about applied animations, rescatters and reverts.
   /// </summary>
   event System.Action<HashSet<IDistributableObject>> OnAnimationsApplied;
   event System.Action OnReScatter;
   event System.Action<ResourceTaskAssignment> OnRevertingClones;

   IReadOnlyEventfulHashSet<IDistributableObject> AllObjects { get; }
   void RevertClones(System.DateTime dateTime, ResourceTaskAssignment assignment);
   bool TryGetClones(ResourceTaskAssignment assignment, out List<IDistributableObject> clones);
   void ApplyAnimations(System.DateTime dateTime, IEnumerable<IDistributableObject> clones);

   /// <summary>
   /// canApplyAnimation is passed by ref, so each handler can read and change the shared flag for
   /// one target.
   /// </summary>
   public delegate void CanApplyAnimationDelegate(IDistributableObject target, ref bool canApplyAnimation);
}
