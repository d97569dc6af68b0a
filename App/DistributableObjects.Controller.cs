/*
 * Keeps clones of each resource model in step with the programme at the timeline's current time.
 * Task, resource, assignment, timeline and shape-edit events all queue one deferred
 * ReScatterObjects call. That call picks the assignments active now and works out how many clones
 * each needs. It trims or reuses that assignment's existing clones, then places new ones at a
 * point, at random, in a grid, inside a work zone or along a path, and animates the result. Clone
 * bookkeeping lives in the outer object's AllClones and AssignmentsToClones, which SpawnClones
 * fills and the removal paths empty. Random placement is seeded per task and resource so layouts
 * repeat, and the global Random state is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esri.HPFramework;
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using GLTFast;
using TELSANIA.Resources;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using VALVIDEX;

/// <summary>
/// Handles the generation of the clones based on the tasks
/// </summary>
public partial class DistributableObjects
{
    public class Controller : IDisposable 
    {
        public readonly DistributableObjects DistributableObjects;
        public readonly IPathDataController PathDataController;
        public readonly IProgrammeController ProgrammeController;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;
        public readonly IProgrammeTasks ProgrammeTasks;
        public readonly IProjectObjectDataController ProjectObjectDataController;
        public readonly IResourceAssignmentModels AssignmentModels;
        public readonly IProjectTimeline ProjectTimeline;
        public readonly IWorkZoneDataController WorkZoneDataController;
        public readonly IShapeObjectController ShapeObjectController;
        public readonly IPreferences Preferences;
        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        
        /// <summary>
        /// Every placement and animation decision in this controller is taken at this one timeline
        /// value, read fresh on each access.
        /// </summary>
        private DateTime CurrentTime => this.ProjectTimeline.CurrentDateTime.Value;

        public Controller(
            DistributableObjects distributableObjects,
            IPathDataController pathDataController,
            IProgrammeController programmeController,
            IProgrammeDataEventController programmeDataEventController,
            IProjectObjectDataController projectObjectDataController,
            IResourceAssignmentModels assignmentModels,
            IProjectTimeline timeline,
            IWorkZoneDataController workZoneDataController,
            IShapeObjectController shapeObjectController,
            IPreferences preferences,
            IResourceKeyframeEditor resourceKeyframeEditor,
            IProgrammeTasks programmeTasks)
        {
            this.DistributableObjects = distributableObjects;
            this.PathDataController = pathDataController;
            this.ProgrammeController = programmeController;
            this.ProgrammeDataEventController = programmeDataEventController;
            this.ProgrammeTasks = programmeTasks;
            this.ProjectObjectDataController = projectObjectDataController;
            this.AssignmentModels = assignmentModels;
            this.ProjectTimeline = timeline;
            this.WorkZoneDataController = workZoneDataController;
            this.ShapeObjectController = shapeObjectController;
            this.Preferences = preferences;
            this.ResourceKeyframeEditor = resourceKeyframeEditor;

            // The animation veto hook and the revert hook let the outer object call back into this
            // controller without holding a reference to it.
            this.DistributableObjects.CanApplyAnimation += this.CanApplyAnimation;
            // RevertClones raises this, so the clones of that one assignment are rebuilt
            // immediately, not deferred, before the outer object animates them.
            this.DistributableObjects.OnRevertingClones += this.DistributeAssignment;

            this.ProgrammeController.OnTasksChanged += this.OnTasksChanged;
            this.ProgrammeDataEventController.OnTaskAssignedResources += this.OnTaskAssignedResources;
            this.ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += this.OnTaskResourceAssignedKeyFrames;
            this.ProgrammeDataEventController.OnProgrammeTaskEdited += this.OnProgrammeTaskEdited;

            this.ProgrammeDataEventController.OnResourceCreated += this.OnResourceChanged;
            this.ProgrammeDataEventController.OnResourceRemoved += this.OnResourceChanged;
            this.ProgrammeDataEventController.OnResourceUpdated += this.OnResourceChanged;
            
            // Both a change to the task collection and a move of the timeline trigger a full
            // rebuild, because either can change which assignments are active and how many
            // instances they need.
            this.ProgrammeTasks.AllCakeTasks.OnCollectionModified += DelayedReScatterObjects;
            this.AssignmentModels.OnAssignmentChanged += this.OnAssignmentChanged;
            this.ProjectTimeline.CurrentDateTime.OnValueChanged += DelayedReScatterObjects;
            
            this.WorkZoneDataController.OnCreateBox += this.OnEditShape;
            this.WorkZoneDataController.OnEditBox += this.OnEditShape;
            this.WorkZoneDataController.OnEditCylinder += this.OnEditShape;
            this.WorkZoneDataController.OnCreatePolygon += this.OnEditShape;
            this.WorkZoneDataController.OnEditPolygon += this.OnEditShape;
            this.WorkZoneDataController.OnEditProperties += this.OnEditShape;
            this.WorkZoneDataController.OnRemove += this.OnEditShape;
            this.WorkZoneDataController.OnTransform += this.OnEditShape;
            
            this.PathDataController.OnCreate += this.OnEditShape;
            this.PathDataController.OnEditShape += this.OnEditShape;
            this.PathDataController.OnEditProperties += this.OnEditShape;
            this.PathDataController.OnRemove += this.OnEditShape;
            this.PathDataController.OnTransform += this.OnEditShape;
        }

        /// <summary>
        /// Each handler added in the constructor is removed here with the same delegate. A
        /// subscription added there without its removal here would keep a disposed controller
        /// rebuilding clones.
        /// </summary>
        public void Dispose()
        {
            this.DistributableObjects.CanApplyAnimation -= this.CanApplyAnimation;
            this.DistributableObjects.OnRevertingClones -= this.DistributeAssignment;

            this.ProgrammeController.OnTasksChanged -= this.OnTasksChanged;
            this.ProgrammeDataEventController.OnTaskAssignedResources -= this.OnTaskAssignedResources;
            this.ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= this.OnTaskResourceAssignedKeyFrames;
            this.ProgrammeDataEventController.OnProgrammeTaskEdited -= this.OnProgrammeTaskEdited;

            this.ProgrammeDataEventController.OnResourceCreated -= this.OnResourceChanged;
            this.ProgrammeDataEventController.OnResourceRemoved -= this.OnResourceChanged;
            this.ProgrammeDataEventController.OnResourceUpdated -= this.OnResourceChanged;
            this.ProgrammeTasks.AllCakeTasks.OnCollectionModified -= DelayedReScatterObjects;
            this.AssignmentModels.OnAssignmentChanged -= this.OnAssignmentChanged;
            this.ProjectTimeline.CurrentDateTime.OnValueChanged -= DelayedReScatterObjects;
            
            this.WorkZoneDataController.OnCreateBox -= this.OnEditShape;
            this.WorkZoneDataController.OnEditBox -= this.OnEditShape;
            this.WorkZoneDataController.OnEditCylinder -= this.OnEditShape;
            this.WorkZoneDataController.OnCreatePolygon -= this.OnEditShape;
            this.WorkZoneDataController.OnEditPolygon -= this.OnEditShape;
            this.WorkZoneDataController.OnEditProperties -= this.OnEditShape;
            this.WorkZoneDataController.OnRemove -= this.OnEditShape;
            this.WorkZoneDataController.OnTransform -= this.OnEditShape;
            this.PathDataController.OnCreate -= this.OnEditShape;
            this.PathDataController.OnEditShape -= this.OnEditShape;
            this.PathDataController.OnEditProperties -= this.OnEditShape;
            this.PathDataController.OnRemove -= this.OnEditShape;
            this.PathDataController.OnTransform -= this.OnEditShape;
        }

        //----------------------------------------------------------------------------------------------
        
        private void CanApplyAnimation(IDistributableObject target, ref bool canApplyAnimation)
        {
            // The value is only ever lowered from true to false. Clones whose assignment has
            // unapplied keyframe edits are not animated, and ApplyAnimations only reapplies their
            // constraints.
            if (canApplyAnimation && this.ResourceKeyframeEditor.HasUnappliedChanges(target.Resource.Assignment))
                canApplyAnimation = false;
        }
        private void OnTasksChanged(List<ProgrammeTask> tasks)
        {
            DelayedReScatterObjects();
        }
        private void OnTaskAssignedResources(
            ProgrammeTask task, 
            HashSet<ResourceTaskAssignment> assignments)
        {
            DelayedReScatterObjects();
        }
        private void OnProgrammeTaskEdited(ProgrammeTask task)
        {
            DelayedReScatterObjects();
        }
        private void OnResourceChanged(ProgrammeResource resource)
        {
            DelayedReScatterObjects();
        }
        private void OnAssignmentChanged(string a)
        {
            DelayedReScatterObjects();
        }
        private void OnTaskResourceAssignedKeyFrames(ProgrammeTask task, ResourceTaskAssignment assignment)
        {
            // Keyframe edits do not change which clones exist or where they were placed, so only
            // this assignment's clones are re-animated, without a rescatter.
            if (this.DistributableObjects.AssignmentsToClones.TryGetValue(assignment, out var clones))
            {
                this.DistributableObjects.ApplyAnimations(this.CurrentTime, clones);
            }
        }
        /// <summary>
        /// Two overloads exist only to match the two shape event signatures. The bool argument is
        /// ignored and both just queue a rebuild.
        /// </summary>
        private void OnEditShape(IShapeData data, bool ignore)
        {
            this.DelayedReScatterObjects();
        }
        private void OnEditShape(IShapeData data)
        {
            this.DelayedReScatterObjects();
        }

        private void DelayedReScatterObjects()
        {
            // Every event funnels here, so a burst of edits queues ReScatterObjects through the
            // unique call list rather than rebuilding once per event.
            DelayCall.AddUnique(this.ReScatterObjects);
        }
        public void ReScatterObjects()
        {
            // Taking itself off the pending unique calls means a direct call also cancels a
            // rebuild already queued by DelayedReScatterObjects, so the work is not repeated on
            // the next delayed pass.
            DelayCall.UniqueCalls.Remove(this.ReScatterObjects);
            List<ResourceTaskAssignment> scatterAssignments = ObjectPool.AcquireList<ResourceTaskAssignment>();
            this.GatherScatterAssignments(scatterAssignments);
            
            // With no active assignment at all, every clone is removed and both registries are
            // emptied, including entries for assignments that still exist but are not active now.
            if (scatterAssignments.Count <= 0)
            {
                this.ClearClones();
            }
            else
            {
                this.DistributeObjects(scatterAssignments);
                // Animations run only after all placement is done, so mount parents and children
                // are already in place when the hierarchy is ordered.
                this.ApplyAnimationsToAllClones();
            }
            
            ObjectPool.Release(scatterAssignments);
            
            // Listeners are told only after clones are placed, animated and the pooled list is
            // released.
            this.DistributableObjects.OnReScatter();
        }

        //----------------------------------------------------------------------------------------------
        
        /// <summary>
        /// Get all the assignments to scatter objects for, 
        /// according to ordering and overlaps.
        /// </summary>
        private void GatherScatterAssignments(List<ResourceTaskAssignment> scatterAssignments)
        {
            // Only assignments of tasks that have started by the current time are considered. For
            // each resource, its assignments are limited to these tasks and sorted by date before
            // the active ones are chosen.
            var tasks = this.ProgrammeTasks.AllCakeTasks;
            
            // An empty task list leaves scatterAssignments empty, which makes ReScatterObjects
            // clear every clone.
            if (tasks.Count <= 0) return;
            
            HashSet<ProgrammeTask> taskSet = ObjectPool.AcquireSet<ProgrammeTask>();
            taskSet.UnionWith(tasks);
            
            HashSet<ProgrammeResource> appliedResources = ObjectPool.AcquireSet<ProgrammeResource>();
            foreach (var task in tasks.Where(t => this.CurrentTime >= t.StartDateTime))
            {
                foreach (var assignment in task.ResourceAssignments)
                {
                    ProgrammeResource res = assignment.Resource;
                    // A resource is handled only once, however many started tasks assign it. The
                    // model check runs first, so an assignment without a model does not mark its
                    // resource as done, and a later assignment of the same resource can still
                    // handle it.
                    if (!this.AssignmentModels.AssignmentGuidToResourceModel.ContainsKey(assignment.GUID)
                        || !appliedResources.Add(res)) continue;
                    
                    List<ResourceTaskAssignment> taskAssignments = ObjectPool.AcquireList<ResourceTaskAssignment>();
                    // Assignments of this resource in tasks outside AllCakeTasks are ignored, even
                    // if their dates cover the current time.
                    taskAssignments.AddRange(res.TaskAssignments.Where(x => taskSet.Contains(x.Task)));
                    // FindLastIndex below depends on this date order to find the latest assignment
                    // that has already started.
                    taskAssignments.Sort(DateTimePeriodExtensions.CompareDates);
                    
                    // This query is lazy over a pooled list. It must be fully consumed by the
                    // AddRange before the list is released further down.
                    var overlapping = taskAssignments.Where(x => x.DoDatesContain(this.CurrentTime));
                    if (!overlapping.IsNullOrEmpty())
                    {
                        // Every assignment of the resource whose dates contain the current time is
                        // scattered, so overlapping assignments each get their own clones.
                        scatterAssignments.AddRange(overlapping);
                    }
                    else if (res.Dates.Persist)
                    {
                        // With persisting dates, the resource keeps the clones of its latest
                        // started assignment between assignments. For example, with A from the 1st
                        // to the 5th and B from the 10th to the 15th, on the 7th index 0 is found
                        // and A stays.
                        int lastAssignment = taskAssignments.FindLastIndex(x => this.CurrentTime >= x.StartDateTime);

                        // The final assignment in the sorted list is not kept. On the 20th in the
                        // example the index is 1, which is not below 1, so nothing is added and
                        // the clones go away.
                        if (lastAssignment > -1 && lastAssignment < taskAssignments.Count - 1)
                        {
                            scatterAssignments.Add(taskAssignments[lastAssignment]);
                        }
                    }
                    
                    ObjectPool.Release(taskAssignments);
                }
            }
            
            ObjectPool.Release(appliedResources);
            ObjectPool.Release(taskSet);
        }
        /// <summary>
        /// Handle scattering of objects around the map.
        /// </summary>
        private void DistributeObjects(List<ResourceTaskAssignment> scatterAssignments)
        {
            // These groupings stay null until AddScatter creates them on first use. The batch
            // methods called after the loop return at once on null.
            Dictionary<IShapeObject, List<Scatter>> zonesToRandomize = default;
            Dictionary<IShapeObject, List<Scatter>> zonesToGrid = default;
            Dictionary<PathObject, List<Scatter>> pathsToScatter = default;

            // Collects every assignment that keeps clones on this pass. RemoveInactiveAssignments
            // takes ownership of the set and releases it.
            HashSet<ResourceTaskAssignment> activeAssignments = ObjectPool.AcquireSet<ResourceTaskAssignment>();
            foreach (var assignment in scatterAssignments)
            {
                // Distribute only for assignments with a resource model
                if (!this.AssignmentModels.AssignmentGuidToResourceModel.TryGetValue(
                        assignment.GUID, out IResourceModel model)) continue;

                // Without a stored transform, a default VbTransform is used as the placement
                // origin.
                if (!this.AssignmentModels.AssignmentGuidToTransform.TryGetValue(assignment.GUID, out VbTransform transform))
                    transform = new VbTransform();

                // Calculate the optimal number of instances
                int instanceCount = assignment.CalculateRequiredInstanceCount(this.CurrentTime.Ticks);
                
                // TryGetClones reports false for an empty list. When clones already meet or exceed
                // the need, the surplus at the end is removed; with 5 clones and a need of 3,
                // indices 4 and 3 go. With too few clones, SpawnClones reuses the existing ones
                // and appends new clones.
                if (this.DistributableObjects.TryGetClones(assignment, out List<IDistributableObject> instances)
                    && instanceCount <= instances.Count)
                {
                    this.ReduceCount(instances, instanceCount);
                }
                
                // A count of zero drops the assignment's entry and returns its pooled list.
                // Because the assignment is never marked active, RemoveInactiveAssignments does
                // not touch it again.
                if (instanceCount <= 0)
                {
                    if (instances != null) ObjectPool.Release(instances);
                    this.DistributableObjects.AssignmentsToClones.Remove(assignment);
                    continue;
                }

                activeAssignments.Add(assignment);
                
                ProgrammeResource.ResourceLayout layout = assignment.Resource.Layout;
                
                var scatter = new Scatter
                {
                    model = model,
                    transform = transform,
                    assignment = assignment,
                    instanceCount = instanceCount
                };

                // GetShape yields null for the Point layout and for missing zones or zones that
                // cannot scatter, so the branches below fall back to placement around the stored
                // transform.
                IShapeObject shapeObject = GetShape(layout.LayoutType, assignment.WorkZoneGUID);
                // A path wins over the layout type: Random or Gridded assignments whose zone is a
                // path are spread along it.
                if (shapeObject is PathObject pathObject)
                {
                    // Assignments sharing a path are batched so that together they occupy one run
                    // along it, not each restarting at its beginning.
                    AddScatter(ref pathsToScatter, pathObject, scatter);
                }
                else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Point)
                {
                    this.ScatterAtPoint(scatter);
                }
                else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Random)
                {
                    if (shapeObject != null)
                    {
                        AddScatter(ref zonesToRandomize, shapeObject, scatter);
                    }
                    else
                    {
                        this.ScatterRandom(scatter);
                    }
                }
                else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Gridded)
                {
                    if (shapeObject != null)
                    {
                        AddScatter(ref zonesToGrid, shapeObject, scatter);
                    }
                    else
                    {
                        this.ScatterGridded(scatter, layout.PaddingX, layout.PaddingZ);
                    }
                }
                else if (assignment.HasKeyframes())
                {
                    // Spawn the clones in the same place, but allow animation to move them around
                    List<Vector3> positions = ObjectPool.AcquireList<Vector3>(0);
                    for (int i = 0; i < instanceCount; i++) positions.Add(default);
                    this.SpawnClones(scatter, positions);
                    ObjectPool.Release(positions);
                }
            }

            // Batched zones and paths are placed only after every assignment is grouped. This lets
            // assignments in the same zone stack their rows after one another.
            this.ScatterShapesRandom(zonesToRandomize);
            this.ScatterShapesGridded(zonesToGrid);
            this.ScatterAlongPaths(pathsToScatter);
            // Runs last because it removes the clones of every assignment not marked active above,
            // and releases that set.
            this.RemoveInactiveAssignments(activeAssignments);
        }
        /// <summary>
        /// Handle scattering of objects around the map.
        /// </summary>
        private void DistributeAssignment(ResourceTaskAssignment assignment)
        {
            // Distribute only for assignments with a resource model
            if (!this.AssignmentModels.AssignmentGuidToResourceModel.TryGetValue(
                    assignment.GUID, out IResourceModel model)) return;

            // Mirrors one pass of the DistributeObjects loop for a single assignment, without
            // batching. Path placement spans only this assignment's own instances, and grid row
            // offsets start fresh instead of after other assignments in the same zone. It does not
            // remove clones of any other assignment.
            if (!this.AssignmentModels.AssignmentGuidToTransform.TryGetValue(assignment.GUID, out VbTransform transform))
                transform = new VbTransform();

            // Calculate the optimal number of instances
            int instanceCount = assignment.CalculateRequiredInstanceCount(this.CurrentTime.Ticks);
                
            if (this.DistributableObjects.TryGetClones(assignment, out List<IDistributableObject> instances)
                && instanceCount <= instances.Count)
            {
                this.ReduceCount(instances, instanceCount);
            }
                
            if (instanceCount <= 0)
            {
                if (instances != null) ObjectPool.Release(instances);
                this.DistributableObjects.AssignmentsToClones.Remove(assignment);
                return;
            }

            ProgrammeResource.ResourceLayout layout = assignment.Resource.Layout;
                
            var scatter = new Scatter
            {
                model = model,
                transform = transform,
                assignment = assignment,
                instanceCount = instanceCount
            };

            IShapeObject shapeObject = GetShape(layout.LayoutType, assignment.WorkZoneGUID);
            if (shapeObject is PathObject pathObject)
            {
                this.ScatterAlongPath(pathObject, scatter);
            }
            else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Point)
            {
                this.ScatterAtPoint(scatter);
            }
            else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Random)
            {
                if (shapeObject != null)
                {
                    this.ScatterShapeRandom(shapeObject, scatter);
                }
                else
                {
                    this.ScatterRandom(scatter);
                }
            }
            else if (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Gridded)
            {
                if (shapeObject != null)
                {
                    this.ScatterShapeGridded(shapeObject, scatter);
                }
                else
                {
                    this.ScatterGridded(scatter, layout.PaddingX, layout.PaddingZ);
                }
            }
            else if (assignment.HasKeyframes())
            {
                // Spawn the clones in the same place, but allow animation to move them around
                List<Vector3> positions = ObjectPool.AcquireList<Vector3>(0);
                for (int i = 0; i < instanceCount; i++) positions.Add(default);
                this.SpawnClones(scatter, positions);
                ObjectPool.Release(positions);
            }
        }
        private void RemoveInactiveAssignments(HashSet<ResourceTaskAssignment> activeAssignments)
        {
            // Keys are gathered first and removed afterwards, because removing entries from the
            // dictionary while enumerating it would throw.
            List<ResourceTaskAssignment> inactiveAssignments = ObjectPool.AcquireList<ResourceTaskAssignment>();
            foreach (var assignment in this.DistributableObjects.AssignmentsToClones)
            {
                if (!activeAssignments.Contains(assignment.Key))
                {
                    inactiveAssignments.Add(assignment.Key);
                    // A target count of zero removes every clone of the inactive assignment before
                    // its pooled list is returned.
                    ReduceCount(assignment.Value, 0);
                    ObjectPool.Release(assignment.Value);
                }
            }
            // The caller's set is released here, so DistributeObjects must not use
            // activeAssignments after this call.
            ObjectPool.Release(activeAssignments);

            foreach (var key in inactiveAssignments)
            {
                this.DistributableObjects.AssignmentsToClones.Remove(key);
            }
            ObjectPool.Release(inactiveAssignments);
        }

        private IShapeObject GetShape(ProgrammeResource.ResourceLayoutType layout, string workZoneGUID)
        {
            // Returns null for the Point layout, for a missing or unknown zone, and for shapes
            // that cannot scatter. The callers then fall back to placement around a point.
            if (layout == ProgrammeResource.ResourceLayoutType.Point 
                || string.IsNullOrEmpty(workZoneGUID)
                || !this.ShapeObjectController.TryGetShape(workZoneGUID, out IShapeObject shape)
                || !shape.SupportsScatter) return null;

            return shape;
        }
        /// <summary>
        /// Creates the dictionary through the ref on first use. Each key collects its scatters in
        /// the order the assignments were met.
        /// </summary>
        private static void AddScatter<TKey>(ref Dictionary<TKey, List<Scatter>> scatters, 
            TKey key,
            Scatter scatter)
        {
            scatters ??= new Dictionary<TKey, List<Scatter>>();
            if (!scatters.TryGetValue(key, out List<Scatter> list))
                scatters.Add(key, list = new List<Scatter>());
            list.Add(scatter);
        }

        //----------------------------------------------------------------------------------------------
        
        private void ScatterAtPoint(Scatter scatter)
        {
            // Every instance gets the same world position, so the clones stack on one spot with
            // the rotation SpawnClones chooses.
            var positions = ObjectPool.AcquireList<Vector3>(0);
            var worldPos = scatter.transform.Position.ToWorldPosition();
            for (int i = 0; i < scatter.instanceCount; i++)
            {
                positions.Add(worldPos);
            }

            this.SpawnClones(scatter, positions);
            ObjectPool.Release(positions);
        }

        //----------------------------------------------------------------------------------------------
        
        private void ScatterRandom(Scatter scatter)
        {
            // Distribute randomly if no work zone
            if (!HierarchyUtils.TryGetBounds(scatter.model.Renderers, out Bounds bounds))
            {
                this.ScatterAtPoint(scatter);
                return;
            }

            // The diagonal of the model's bounds sets the spacing scale.
            float magnitude = bounds.size.magnitude;

            // Seeding from the task and resource gives the same assignment the same layout on
            // every rebuild. The previous state is restored at the end so other code's randomness
            // is not affected.
            var preRandomState = this.SetRandomSeed(scatter.assignment);
            
            // First clone at centroid.
            Vector3 position = scatter.transform.Position.ToWorldPosition();

            var positions = ObjectPool.AcquireList<Vector3>(0);
            positions.Add(position);
            
            // Position others in random positions around it.
            for (int i = 1; i < scatter.instanceCount; i ++)
            {
                Vector3 pos = position;
                // The radius grows with the square root of the index, so the covered area grows in
                // step with the count and density stays roughly even. With a diagonal of 2, clone
                // 4 lands up to 4 units from the centre.
                Vector2 single = Mathf.Sqrt(i) * magnitude * Random.insideUnitCircle;
                pos.x += single.x;
                pos.z += single.y;
                positions.Add(pos);
            }

            // Rotations are drawn after the positions from the same seeded sequence, so they
            // repeat too.
            var rotations = GetRandomRotations(positions.Count);
            
            this.SpawnClones(scatter, positions, null, rotations);

            ObjectPool.Release(positions);
            ObjectPool.Release(rotations);
            Random.state = preRandomState;
        }

        private void ScatterGridded(Scatter scatter, float paddingX, float paddingZ)
        {
            // Override default padding with object's bounds
            if (HierarchyUtils.TryGetBounds(scatter.model.Renderers, out var bounds))
            {
                var size = bounds.size;
                // The object's size is added away from zero, keeping the padding's sign. A padding
                // of 0.5 with width 2 becomes 2.5, and -0.5 becomes -2.5, which grows the grid in
                // the negative direction.
                paddingX += paddingX >= 0 ? size.x : -size.x;
                paddingZ += paddingZ >= 0 ? size.z : -size.z;
            }

            // The grid is square-ish. For 10 instances a side is 4, and columns fill 4, 4 and then
            // 2 before both loops stop.
            int numSide = Mathf.CeilToInt(Mathf.Sqrt(scatter.instanceCount));

            var preRandomState = this.SetRandomSeed(scatter.assignment);
            Vector3 orig = scatter.transform.Position.ToWorldPosition();

            var positions = ObjectPool.AcquireList<Vector3>(0);
            // The outer check stops new columns once the count is reached; the inner break ends
            // the partly filled column.
            for (int x = 0; x < numSide && positions.Count < scatter.instanceCount; x++)
            {
                for (int z = 0; z < numSide; z++)
                {
                    var position = orig;
                    position.x += x * paddingX;
                    position.z += z * paddingZ;
                    positions.Add(position);

                    if (positions.Count >= scatter.instanceCount) break;
                }
            }

            var rotation = Quaternion.Euler(0f, this.Preferences.DefaultObjectRotation.Value, 0f);
            this.SpawnClones(scatter, positions, rotation);
            
            ObjectPool.Release(positions);
            Random.state = preRandomState;
        }

        //----------------------------------------------------------------------------------------------
        
        private void ScatterShapesGridded(Dictionary<IShapeObject, List<Scatter>> scattersPerShape)
        {
            // Null means no assignment in this pass used a gridded zone.
            if (scattersPerShape == null) return;
            
            foreach (var kvp in scattersPerShape)
            {
                this.ScatterShapeGridded(kvp.Key, kvp.Value);
            }
        }
        private void ScatterShapeGridded(IShapeObject shape, List<Scatter> scatters)
        {
            IShapeData data = shape.Data;

            // Box and polygon scatters share one row offset, so each later assignment's rows start
            // after the previous assignment's last row. Cylinder scatters carry no offset, so each
            // assignment starts again at angle zero on the same ring.
            switch (data)
            {
                case BoxZoneData _:
                {
                    GetBoxData(data, out Vector3 orig, out Vector3 side, out Vector3 sideDir, out Vector3 straightDir);
                    var rowOffset = 0f;
                    foreach (var scatter in scatters)
                    {
                        this.ScatterBoxGridded(shape, ref side, sideDir, straightDir, orig, ref rowOffset, scatter);
                    }

                    break;
                }
                case CylinderZoneData cylinder:
                {
                    foreach (var scatter in scatters)
                    {
                        this.ScatterCylinderGridded(shape, cylinder, scatter);
                    }

                    break;
                }
                case PolygonZoneData _:
                {
                    GetPolygonData(data, out Vector3 side, out Vector3 straight, out Bounds gridBounds, out Vector3 orig);
                    var rowOffset = 1f;
                    foreach (var scatter in scatters)
                    {
                        this.ScatterPolygonGridded(shape, data, side, straight, ref gridBounds, orig, ref rowOffset, scatter);
                    }
                    break;
                }
                default:
                    Debug.LogWarning($"Unsupported workzone tool type {data.GetType().Name}");
                    break;
            }
        }
        private void ScatterShapeGridded(IShapeObject shape, Scatter scatter)
        {
            IShapeData data = shape.Data;

            if (data is BoxZoneData)
            {
                GetBoxData(data, out Vector3 orig, out Vector3 side, out Vector3 sideDir, out Vector3 straightDir);
                var rowOffset = 0f;
                this.ScatterBoxGridded(shape, ref side, sideDir, straightDir, orig, ref rowOffset, scatter);
            }
            else if (data is CylinderZoneData cylinder)
            {
                this.ScatterCylinderGridded(shape, cylinder, scatter);
            }
            else if (data is PolygonZoneData)
            {
                GetPolygonData(data, out Vector3 side, out Vector3 straight, out Bounds gridBounds, out Vector3 orig);
                var rowOffset = 1f;
                this.ScatterPolygonGridded(shape, data, side, straight, ref gridBounds, orig, ref rowOffset, scatter);
            }
            else
            {
                Debug.LogWarning($"Unsupported workzone tool type {data.GetType().Name}");
            }
        }
        
        /// <summary>
        /// Needs at least four positions. Corner 0 is the origin, corner 1 gives the row edge with
        /// its length, and corner 3 gives the direction rows advance in.
        /// </summary>
        private static void GetBoxData(IShapeData data, out Vector3 orig, out Vector3 side, out Vector3 sideDir, out Vector3 straightDir)
        {
            orig = data.Positions[0];
            side = data.Positions[1] - orig;
            sideDir = Vector3.Normalize(side);
            straightDir = Vector3.Normalize(data.Positions[3] - orig);
        }

        private void ScatterBoxGridded(IShapeObject shape, ref Vector3 side, Vector3 sideDir, Vector3 straightDir, Vector3 orig,
            ref float rowOffset, Scatter scatter)
        {
            IResourceModel model = scatter.model;
            ProgrammeResource.ResourceLayout layout = scatter.assignment.Resource.Layout;
            int instanceCount = scatter.instanceCount;
            
            // Get the total size of the object, including all its children
            var bounds = model.Renderers[0].bounds;
            foreach (var renderer in model.Renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            
            // Spacing is the model's footprint plus the layout padding on each axis.
            float xDist = bounds.size.x + layout.PaddingX;
            float zDist = bounds.size.z + layout.PaddingZ;

            var positions = new List<Vector3>(instanceCount);
            // Enough slots to span the box edge. An edge of 10 with spacing 3 gives 4 per row, so
            // 10 instances fill rows of 4, 4 and 2.
            int countPerRow = Mathf.CeilToInt(side.magnitude / xDist);
            
            for (int i = 0; i < instanceCount; i++)
            {
                int x = i % countPerRow;
                int z = i / countPerRow;

                // Grid positions are built in the shape's local space from the box corners and
                // then turned into world space by the shape's transform.
                Vector3 pos = orig + xDist * x * sideDir + straightDir * (z * zDist + rowOffset);
                positions.Add(shape.transform.TransformPoint(pos));
            }
            
            // Increment offset to stack rectangles
            rowOffset += ((instanceCount + countPerRow - 1) / countPerRow) * zDist;
            
            var rotation = Quaternion.FromToRotation(Vector3.right, side);
            this.SpawnClones(scatter, positions, rotation);
        }
        
        private void ScatterCylinderGridded(IShapeObject shape, CylinderZoneData cylinder, Scatter scatter)
        {
            // Clones are spread evenly on the rim of the circle, not inside it; 4 instances sit at
            // 0, 90, 180 and 270 degrees.
            List<Vector3> positions = ObjectPool.AcquireList<Vector3>(scatter.instanceCount);
            
            var deltaAngle = Mathf.PI * 2 / scatter.instanceCount;
            for (int i = 0; i < scatter.instanceCount; i++)
            {
                var angle = i * deltaAngle;
                // Points lie on the local XZ plane at height zero before the shape's transform
                // moves them into world space.
                var position = new Vector3(Mathf.Cos(angle) * cylinder.Radius, 0f, Mathf.Sin(angle) * cylinder.Radius);
                position = shape.transform.TransformPoint(position);
                positions.Add(position);
            }

            var rotation = shape.transform.rotation;
            this.SpawnClones(scatter, positions, rotation);
            ObjectPool.Release(positions);
        }

        /// <summary>
        /// Works in a frame aligned with the polygon's first edge. The bounds are grown by each
        /// vertex's coordinate along side and straight, and orig maps the minimum of those bounds
        /// back to an XZ position at height zero.
        /// </summary>
        private static void GetPolygonData(IShapeData data, out Vector3 side, out Vector3 straight, out Bounds gridBounds, out Vector3 orig)
        {
            GetPolygonDirections(data.Positions, out side, out straight);
            gridBounds = new Bounds(data.Positions[0], Vector3.zero);
            foreach (var pos in data.Positions)
            {
                gridBounds.Encapsulate(new Vector3(Vector3.Dot(side, pos), 0f, Vector3.Dot(straight, pos)));
            }

            orig = new Vector3(side.x * gridBounds.min.x + straight.x * gridBounds.min.z, 0, 
                               side.z * gridBounds.min.x + straight.z * gridBounds.min.z);
        }

        /// <summary>
        /// side is the unit direction from the first point to the second.
        /// </summary>
        private static void GetPolygonDirections(List<Vector3> points, out Vector3 side, out Vector3 straight)
        {
            var first = points[0];
            side = points[1] - first;
            side.Normalize();
            
            // Compute weighted average direction from all points
            var avg = Vector3.zero;
            for (int i = 1; i < points.Count; i++) {
                var current = points[i];
                avg += (current - first).normalized;
            }
            // Dividing by the full count only scales the average; the later normalisation removes
            // that scale.
            avg /= points.Count;
            
            // Compute cross direction
            straight = Vector3.Cross(side, -Vector3.Cross(side, avg));
            straight.Normalize();
        }

        private void ScatterPolygonGridded(IShapeObject shape, IShapeData data, Vector3 side, Vector3 straight,
            ref Bounds gridBounds, Vector3 orig, ref float rowOffset, Scatter scatter)
        {
            IResourceModel model = scatter.model;
            ProgrammeResource.ResourceLayout layout = scatter.assignment.Resource.Layout;
            int instanceCount = scatter.instanceCount;
            
            // Get the total size of the object, including all its children
            var bounds = model.Renderers[0].bounds;
            foreach (var renderer in model.Renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            
            float xDist = bounds.size.x + layout.PaddingX;
            float zDist = bounds.size.z + layout.PaddingZ;
            
            Quaternion rotation = Quaternion.FromToRotation(Vector3.right, side);

            var positions = new List<Vector3>(instanceCount);
            // Columns span the width of the aligned bounds. Rows cover the remaining depth after
            // the offset taken by earlier assignments.
            int n = Mathf.CeilToInt(gridBounds.size.x / xDist);
            int m = Mathf.CeilToInt((gridBounds.size.z - rowOffset) / zDist);
            int remaining = instanceCount;
            bool filled = false;
            
            // First try to fully fill rows that fit within the polygon
            int j = 0;
            for (; j < m; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    Vector3 pos = orig + xDist * i * side + straight * (j * zDist + rowOffset);
                    // Grid points are tested in the shape's local space, the same space as
                    // data.Positions, before being transformed to world space. Points outside the
                    // polygon are skipped.
                    if (!this.PolygonContainsPointXZ(data.Positions, pos)) continue;
                    
                    positions.Add(shape.transform.TransformPoint(pos));
                    if (--remaining == 0)
                    {
                        filled = true;
                        break;
                    }
                }
                if (filled) break;
            }
            
            // Fill additional offset rows
            if (!filled)
            {
                // If the polygon could not hold every instance, rows continue past its depth with
                // no containment test until the count is met.
                for (j = m; ; j++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 pos = orig + xDist * i * side + straight * (j * zDist + rowOffset);
                        positions.Add(shape.transform.TransformPoint(pos));
                        if (--remaining == 0)
                        {
                            filled = true;
                            break;
                        }
                    }
                    if (filled) break;
                }
            }
            
            // Increment offset to stack polygons
            rowOffset += (j + 1) * zDist;

            this.SpawnClones(scatter, positions, rotation);
        }

        //----------------------------------------------------------------------------------------------

        private void ScatterShapesRandom(Dictionary<IShapeObject, List<Scatter>> scattersPerShape)
        {
            // Null means no assignment in this pass used a random zone.
            if (scattersPerShape == null) return;
            
            foreach (var kvp in scattersPerShape)
            {
                this.ScatterShapeRandom(kvp.Key, kvp.Value);
            }
        }
        /// <summary>
        /// Distribute randomly inside the shape zone
        /// </summary>
        private void ScatterShapeRandom(IShapeObject shape, List<Scatter> scatters)
        {
            // Triangulation is done once per shape and shared by every assignment scattered in it.
            GetShapeRandomData(shape, out Transform transform, out List<Vector3> sanitisedVertices, out List<int> indices, out int triCount);
            foreach (var scatter in scatters)
            {
                this.ScatterShapeRandom(transform, sanitisedVertices, indices, triCount, scatter);
            }
            ReleaseShapeRandomData(sanitisedVertices, indices);
        }
        /// <summary>
        /// Distribute randomly inside the shape zone
        /// </summary>
        private void ScatterShapeRandom(IShapeObject shape, Scatter scatter)
        {
            GetShapeRandomData(shape, out Transform transform, out List<Vector3> sanitisedVertices, out List<int> indices, out int triCount);
            this.ScatterShapeRandom(transform, sanitisedVertices, indices, triCount, scatter);
            ReleaseShapeRandomData(sanitisedVertices, indices);
        }
        /// <summary>
        /// Get data required for scattering randomly.
        /// </summary>
        private static void GetShapeRandomData(IShapeObject shape, out Transform transform, out List<Vector3> sanitisedVertices, out List<int> indices, out int triangleCount)
        {
            transform = shape.transform;
            sanitisedVertices = ObjectPool.AcquireList<Vector3>(0);
            ProceduralPolygonGenerator.SanitizePoints(shape.Data.Positions, sanitisedVertices);
            indices = ObjectPool.AcquireList<int>(0);
            Triangulator.TriangulateXZ(sanitisedVertices, indices, out _);
            triangleCount = indices.Count / 3;
        }
        private void ScatterShapeRandom(Transform transform, List<Vector3> sanitisedVertices, List<int> indices, int triangleCount, Scatter scatter)
        {
            ResourceTaskAssignment assignment = scatter.assignment;
            var preRandomState = this.SetRandomSeed(assignment);

            var positions = ObjectPool.AcquireList<Vector3>(0);
            for (int i = 0; i < scatter.instanceCount; i++)
            {
                // Each triangle has the same chance of being picked, whatever its area.
                int triangle = Random.Range(0, triangleCount) * 3;
                Vector3 position = Trigonometry.RandomInsideTriangle(
                    sanitisedVertices[indices[triangle]],
                    sanitisedVertices[indices[triangle + 1]],
                    sanitisedVertices[indices[triangle + 2]]);
                
                // Convert from shape space to world space
                position = transform.TransformPoint(position);
                positions.Add(position);
            }
            
            var rotations = GetRandomRotations(positions.Count);
            
            // Each clone gets its own random yaw from the seeded sequence, so rebuilding gives the
            // same result.
            this.SpawnClones(scatter, positions, rotations: rotations);
            
            ObjectPool.Release(positions);
            ObjectPool.Release(rotations);
            Random.state = preRandomState;
        }
        private static void ReleaseShapeRandomData(List<Vector3> sanitisedVertices, List<int> indices)
        {
            ObjectPool.Release(sanitisedVertices);
            ObjectPool.Release(indices);
        }
        
        //----------------------------------------------------------------------------------------------
        
        /// <summary>
        /// Distribute along the curve of the path
        /// </summary>
        private void ScatterAlongPaths(Dictionary<PathObject, List<Scatter>> scattersPerPath)
        {
            if (scattersPerPath == null) return;
            
            foreach (var kvp in scattersPerPath)
            {
                this.ScatterAlongPath(kvp.Key, kvp.Value);
            }
        }
        /// <summary>
        /// Distribute along the curve of the path
        /// </summary>
        private void ScatterAlongPath(PathObject path, List<Scatter> scatters)
        {
            // Instances are counted across all assignments on the path, and the shared index hands
            // each assignment the next run of positions. With scatters of 3 and 2, the fractions
            // are 0, 0.2 and 0.4, then 0.6 and 0.8.
            var instanceCount = scatters.Sum(s => s.instanceCount);
            int index = 0;
            foreach (var scatter in scatters)
            {
                ScatterAlongPath(path, instanceCount, ref index, scatter);    
            }
        }
        
        /// <summary>
        /// Distribute along the curve of the path
        /// </summary>
        private void ScatterAlongPath(PathObject path, Scatter scatter)
        {
            int instanceCount = scatter.instanceCount;
            int index = 0;
            ScatterAlongPath(path, instanceCount, ref index, scatter);
        }
        /// <summary>
        /// Distribute along the curve of the path
        /// </summary>
        private void ScatterAlongPath(PathObject path, int totalNumInstances, ref int index, Scatter scatter)
        {
            var positions = ObjectPool.AcquireList<Vector3>(0);
            var rotations = ObjectPool.AcquireList<Quaternion>(0);
            
            for (int i = 0; i < scatter.instanceCount; i++)
            {
                // The fraction runs from 0 and never reaches 1, because the index stays below the
                // total.
                float currentPercent = (float) index / totalNumInstances;
                
                // Only the fraction along the path varies; the transform and time passed are
                // defaults.
                ITransformer.Parameters parameters = new ITransformer.Parameters(new VbTransform(), 
                    new DateTime(), 
                    currentPercent);
                
                // Each clone takes both its position and its orientation from the path at that
                // fraction.
                path.LocalToWorld(parameters).ToWorld(out Vector3 position, out Quaternion rotation);
                
                positions.Add(position);
                rotations.Add(rotation);

                index++;
            }

            this.SpawnClones(scatter, positions, rotations: rotations);
            
            ObjectPool.Release(positions);
            ObjectPool.Release(rotations);
        }

        //----------------------------------------------------------------------------------------------
        
        /// <summary>
        /// Handles spawning of actual game objects
        /// </summary>
        /// <param name="scatter">Scattering parameters</param>
        /// <param name="positions">List of positions.</param>
        /// <param name="rotation">Rotation used for positions beyond the end of the rotations list.</param>
        /// <param name="rotations">List of rotations. If null, the default object rotation from the preferences is used.</param>
        private void SpawnClones(
            Scatter scatter,
            List<Vector3> positions, 
            Quaternion? rotation = null,
            List<Quaternion> rotations = null)
        {
            ResourceTaskAssignment assignment = scatter.assignment;
            IResourceModel model = scatter.model;
            
            GameObject original = model.GameObject;
            // A model whose GameObject is gone produces no clones and leaves any existing ones as
            // they are.
            if (original == null) return;
            
            Transform originalTransform = original.transform;
            Transform parent = originalTransform.parent;

            var hasRandomness = false;
            var preRandomState = Random.state;

            // The first spawn for an assignment registers a pooled list that later passes reuse,
            // trim or remove.
            if (!this.DistributableObjects.AssignmentsToClones.TryGetValue(assignment, out List<IDistributableObject> clones))
            {
                clones = ObjectPool.AcquireList<IDistributableObject>(0);
                this.DistributableObjects.AssignmentsToClones.Add(assignment, clones);
            }
            
            // While keyframe edits are unapplied, the existing clones keep their current state;
            // only clones beyond the current count are added.
            int startIndex = this.ResourceKeyframeEditor.HasUnappliedChanges(assignment) ? clones.Count : 0;

            for (int i = startIndex; i < positions.Count; i++)
            {
                Quaternion rot;

                if (rotations != null)
                {
                    // Per-clone rotations take priority. The single rotation only fills in past
                    // the end of that list, so it must be non-null whenever the list is shorter
                    // than the positions.
                    rot = rotations.Count > i ? rotations[i] : rotation.Value;
                }
                else
                {
                    if (!hasRandomness)
                    {
                        // only set random seed if we haven't 
                        // got rotations provided or defined 
                        hasRandomness = true;
                        // Seeded once per call. Random.state is restored to its entry value at the
                        // end in every case.
                        SetRandomSeed(assignment);
                    }

                    rot = Quaternion.Euler(new Vector3(0, this.Preferences.DefaultObjectRotation.Value, 0));
                }

                IDistributableObject cloneBehaviour;
                Transform clone;
                
                if (i < clones.Count)
                {
                    cloneBehaviour = clones[i];
                    clone = cloneBehaviour.transform;
                    // A reused clone is rebound to the instance at its index, so
                    // assignment.Instances must have at least as many entries as there are
                    // positions.
                    cloneBehaviour.SetResource(assignment.Instances[i]);
                }
                else
                {
                    // New clones copy the model under the same parent. The project-object and glTF
                    // components are destroyed on the copy and a DistributableObject is added to
                    // track it.
                    clone = Object.Instantiate(originalTransform, parent);
                    clone.SetHPParent(false);
                    Object.Destroy(clone.GetComponent<IProjectObject>() as Object);
                    Object.Destroy(clone.GetComponent<GltfAsset>());
                    cloneBehaviour = clone.gameObject.AddComponent<DistributableObject>();
                    cloneBehaviour.Initialize(assignment.Instances[i], model);
                    // Removing a clone drops it from both this assignment's list and AllClones, so
                    // ReduceCount and ClearClones keep the registries in step.
                    cloneBehaviour.OnRemoved += behaviour =>
                    {
                        clones.Remove(behaviour);
                        this.DistributableObjects.AllClones.Remove(behaviour);
                    };
                    
                    clones.Add(cloneBehaviour);
                    this.DistributableObjects.AllClones.Add(cloneBehaviour);
                }

                cloneBehaviour.CaptureTransform(positions[i], rot);

                // The captured transform is applied at once only for clones without keyframes.
                // Animated clones are placed later by ApplyAnimations.
                if (cloneBehaviour.Resource.KeyFrames == null || cloneBehaviour.Resource.KeyFrames.Count == 0)
                {
                    cloneBehaviour.StoredTransform.Apply(clone, true);
                }
                
                cloneBehaviour.AnimationController?.ApplyConstraints();
            }
            
            Random.state = preRandomState;
        }
        
        /// <summary>
        /// Get a list of random rotations.
        /// </summary>
        /// <returns>The list of rotations. Make sure to call Utility.ObjectPool.Release once finished with the result.</returns>
        public static List<Quaternion> GetRandomRotations(int count)
        {
            // Yaw-only rotations of 0 to 360 degrees, drawn from the current Random state. Callers
            // seed first so the result repeats.
            var res = ObjectPool.AcquireList<Quaternion>(count);
            for (var i = 0; i < count; i++)
            {
                var rot = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
                res.Add(rot);
            }

            return res;
        }
        
        /// <summary> Tests if a point is a polygon in the XZ plane (line cast test). </summary>
        private bool PolygonContainsPointXZ(List<Vector3> polyPoints, Vector3 p)
        {
            // Even-odd ray test in the XZ plane that ignores height. Each edge a horizontal ray
            // from the point crosses flips the result.
            int j = polyPoints.Count - 1;
            bool oddNodes = false;
            for (int i=0; i< polyPoints.Count; i++)
            {
                var pi = polyPoints[i];
                var pj = polyPoints[j];
                // The half-open comparison counts a vertex on the ray only once. It also skips
                // edges with equal z, so the division below never divides by zero.
                if ((pi.z <= p.z && p.z < pj.z) || (pj.z <= p.z && p.z < pi.z))
                {
                    if (p.x < (pj.x - pi.x) * (p.z - pi.z) / (pj.z - pi.z) + pi.x)
                    {
                        oddNodes = !oddNodes;
                    }
                }

                j = i;
            }
            return oddNodes;
        }

        private void ClearClones()
        {
            // Clones are copied out first because removing one can change AllClones while it is
            // being enumerated.
            List<IDistributableObject> clones = ObjectPool.AcquireList<IDistributableObject>();
            foreach (var clone in this.DistributableObjects.AllClones)
            {
                clones.Add(clone);
            }

            foreach (var clone in clones)
            {
                clone.Remove();
            }
            ObjectPool.Release(clones);
            
            this.DistributableObjects.AllClones.Clear();
            // Both registries are emptied after removal, so the next rebuild starts with no
            // clones.
            this.DistributableObjects.AssignmentsToClones.Clear();
        }
        private void ReduceCount(List<IDistributableObject> clones, int count)
        {
            // Removes from the end down to index count, so count 0 removes every clone and a count
            // at or above the list length removes none.
            for (int i = clones.Count - 1; i >= count; i--)
            {
                clones[i].Remove();
            }
        }
        private void ApplyAnimationsToAllClones()
        {
            this.DistributableObjects.ApplyAnimations(this.CurrentTime, this.DistributableObjects.AllClones);
        }

        //----------------------------------------------------------------------------------------------

        /// <summary>
        /// Use this to initialise the random seed for consistency
        /// </summary>
        public Random.State SetRandomSeed(ResourceTaskAssignment assignment)
        {
            // Save random seed
            Random.State preRandomState = Random.state;

            // The seed depends only on the task and resource ids, so the same assignment gets the
            // same sequence on every rebuild.
            Hash128 hashForRandomSeed = new Hash128();
            hashForRandomSeed.Append(assignment.Task.UniqueId);
            hashForRandomSeed.Append(assignment.Resource.UniqueId);
            Random.InitState(hashForRandomSeed.GetHashCode());
            
            // The caller restores this state once it has finished drawing, so seeding leaves no
            // trace on the global Random sequence.
            return preRandomState;
        }
        
        //----------------------------------------------------------------------------------------------

        private class Scatter {
            /// <summary>
            /// Bundles what placement needs for one assignment: the model to copy, its origin
            /// transform, the assignment and the number of clones.
            /// </summary>
            public IResourceModel model;
            public VbTransform transform;
            public ResourceTaskAssignment assignment;
            public int instanceCount;
        }
    }
}
