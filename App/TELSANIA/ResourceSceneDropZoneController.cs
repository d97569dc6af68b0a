/*
 * Lets resources be dropped into the scene and also answers whether a drop would be accepted. Both
 * questions go through one private HandleDrop overload, and a flag selects between checking and
 * acting. Nothing is accepted while the resource cache is not up to date. Each dragged item is
 * reduced to a guid, plus an optional programme resource and task assignment, and
 * LinkedResource.TryCreate turns these into an object to instantiate at the hit point.
 */
using System.Collections.Generic;
using VALVIDEX.Utility;
using VALVIDEX.Controller;

using TELSANIA.Resources;

namespace TELSANIA
{
    public class ResourceSceneDropZoneController : SceneDropZoneController<object>
    {
        public readonly IResourceInstantiationController ResourceInstantiationController;
        public readonly IResourceCache ResourceCache;
        public readonly IPrefabDefinitions PrefabDefinitions;
        public readonly IResourceAssignmentModels AssignmentModels;
        public readonly IProjectTimeline ProjectTimeline;

        public override Feature Feature => Features.Resources;

        public ResourceSceneDropZoneController(SceneDropZoneControllerReferences references, IResourceInstantiationController resourceInstantiationController, IResourceCache resourceCache, IPrefabDefinitions prefabDefinitions, IResourceAssignmentModels assignmentModels, IProjectTimeline projectTimeline) : base(references)
        {
            ResourceInstantiationController = resourceInstantiationController;
            ResourceCache = resourceCache;
            PrefabDefinitions = prefabDefinitions;
            AssignmentModels = assignmentModels;
            ProjectTimeline = projectTimeline;
        }

        /// <summary>
        /// In check mode the scan stops at the first item that TryCreate accepts, so the answer
        /// needs only one droppable item.
        /// </summary>
        protected override bool CanDrop(IReadOnlyList<object> items, VBRaycastHit target) => HandleDrop(items, target, executeDrop: false);
        protected override bool HandleDrop(IReadOnlyList<object> items, VBRaycastHit target) => HandleDrop(items, target, executeDrop: true);

        /// <summary>
        /// Returns true when at least one item produced a linked resource. In execute mode every
        /// accepted item is instantiated at target.Point, not just the first.
        /// </summary>
        private bool HandleDrop(IReadOnlyList<object> items, VBRaycastHit target, bool executeDrop)
        {
            // With a stale cache nothing is dropped or accepted. Only an actual drop calls
            // AssertIsUpToDate; a hover check stays silent.
            if (ResourceCache.CurrentState != TELSANIA.Resources.ResourceCache.State.UpToDate)
            {
                if (executeDrop)
                {
                    ResourceCache.AssertIsUpToDate();
                }

                return false;
            }

            var dropped = false;

            foreach (var item in items)
            {
                string guid;
                ProgrammeResource programmeResource;
                ResourceTaskAssignment assignment;

                // A ResourceData gives only its guid. A ProgrammeResource also passes itself. A
                // ResourceInstance counts only when its scene object is null or destroyed, so it
                // can be placed again, and any other item is skipped.
                switch (item)
                {
                    case ResourceData resourceData:
                        assignment = null;
                        programmeResource = null;
                        guid = resourceData.Guid;
                        break;
                    case ProgrammeResource progRes:
                        assignment = null;
                        programmeResource = progRes;
                        guid = programmeResource.Guid;
                        break;
                    case ResourceInstance instance when instance.DistributableObject.IsNullOrDestroyed():
                        assignment = instance.Assignment;
                        // An assignment that already has a transform registered is still placed in
                        // the scene, so it is skipped rather than duplicated.
                        if (AssignmentModels.AssignmentGuidToTransform.ContainsKey(assignment.GUID))
                        {
                            continue;
                        }
                        programmeResource = assignment.Resource;
                        guid = programmeResource.Guid;
                        break;
                    default:
                        continue;
                }

                if (LinkedResource.TryCreate(ResourceCache, PrefabDefinitions, guid, programmeResource, assignment, out var res))
                {
                    // For example, with items [ResourceData, string] the string hits default, the
                    // ResourceData reaches TryCreate, and a successful create returns true at once
                    // in check mode or instantiates one object when dropping.
                    if (executeDrop)
                    {
                        ResourceInstantiationController.InstantiateProjectObject(res, target.Point);
                    }
                    else
                    {
                        return true;
                    }

                    dropped = true;
                }
            }

            return dropped;
        }
    }
}
