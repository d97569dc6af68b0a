/*
 * Builds a view's time snapshot, ArView.timeData, for its date range. The snapshot holds the tasks
 * that overlap that range, have a nonzero duration and carry BIM links, resource assignments,
 * linked annotations or a path. It also holds prefab data for the resources, the paths those tasks
 * reference and the annotations. Every world position is re-expressed relative to the view's
 * ground anchor by subtracting the ground position. GatherData runs the steps in order: the
 * model-name map, then tasks, which also collect path GUIDs and linked annotations, then
 * annotation cloning and then paths. It reports assignments whose keyframes could not be gathered
 * through an out list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using UnityEngine;

public class ArViewTimeDataGatherer : IArViewTimeDataGatherer
{
    #region Variables

    public readonly IProgrammeController ProgrammeController;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectObjectDataController ProjectObjectDataController;
    public readonly IPathDataController PathDataController;
    public readonly IPrefabDefinitions PrefabDefinitions;
    public readonly IResourceCache ResourceCache;
    public readonly IAnnotations Annotations;

    #endregion

    /// <summary>
    /// Takes the concrete ProjectObjectDataController but stores it through the interface field.
    /// </summary>
    public ArViewTimeDataGatherer(IProgrammeController programmeController, IProjectObjectManager projectObjectManager,
        ProjectObjectDataController projectObjectDataController, IPathDataController pathDataController, IPrefabDefinitions prefabDefinitions, IResourceCache resourceCache, IAnnotations annotations)
    {
        ProgrammeController = programmeController;
        ProjectObjectManager = projectObjectManager;
        ProjectObjectDataController = projectObjectDataController;
        PathDataController = pathDataController;
        PrefabDefinitions = prefabDefinitions;
        ResourceCache = resourceCache;
        Annotations = annotations;
    }
        
    #region GatherData
        
    /// <summary>
    /// Leaves timeData untouched and returns a null skipped list when timeInfo is missing or its
    /// range is invalid. Otherwise it reuses an existing timeData and overwrites its Tasks, Paths
    /// and Annotations. ResourcePrefabs is only created when null, so earlier entries stay.
    /// </summary>
    public void GatherData(ArView view, out List<ResourceTaskAssignment> skippedAssignments)
    {
        if (view.timeInfo?.DateRange.IsValid != true)
        {
            skippedAssignments = null;
            return;
        }

        view.timeData ??= new ArViewTimeData();

        var modelNameToProjectObject = ObjectPool.AcquireDictionary<string, IProjectObject>();
        GatherModelNameToProjectObject(view, modelNameToProjectObject);

        var parentGuids = ObjectPool.AcquireSet<string>();
        var groundPosition = ((ArViewUpdate.Base)view).GroundPosition.position.ToWorldPosition();

        // Must run before GatherPaths, because it fills parentGuids, which GatherPaths reads. The
        // annotations it returns are replaced in place by clones before they are stored.
        view.timeData.Tasks = GatherTasks(view.timeData, view.timeInfo.DateRange, modelNameToProjectObject, groundPosition, parentGuids, out skippedAssignments, out var annotations);
        CloneAnnotations(annotations, groundPosition);
        view.timeData.Paths = GatherPaths(parentGuids, groundPosition);
        view.timeData.Annotations = annotations;

        // Neither pooled collection is referenced by timeData, so both can go back to the pool.
        ObjectPool.Release(modelNameToProjectObject);
        ObjectPool.Release(parentGuids);
    }

    /// <summary>
    /// Keys each visibility set's project object by model file name so task BIM links can be
    /// resolved by name. The lookup is a linear search per set that stops at the first GUID match.
    /// A later set with the same model name overwrites the earlier entry.
    /// </summary>
    private void GatherModelNameToProjectObject(ArView view, IDictionary<string, IProjectObject> modelNameToProjectObject)
    {
        foreach (var visibilitySet in ((ArViewUpdate.Base)view).VisibilitySets)
        {
            foreach (var projectObject in ProjectObjectManager.ProjectObjects)
            {
                if (projectObject.Data.GUID != visibilitySet.projectObjectGUID)
                    continue;
                var modelName = projectObject.Data.ModelFileName;
                modelNameToProjectObject[modelName] = projectObject;
                break;
            }
        }
    }

    /// <summary>
    /// Annotations without task ids are included no matter which tasks qualify. The HashSet keeps
    /// an annotation linked to several tasks only once. Only the first path that lists a task is
    /// recorded for it.
    /// </summary>
    private List<ArTask> GatherTasks(ArViewTimeData timeData, DateTimePeriod dateRange, IDictionary<string, IProjectObject> modelNameToProjectObject, Vector3 groundPosition, HashSet<string> parentGuids, out List<ResourceTaskAssignment> skippedAssignments, out AnnotationData[] annotations)
    {
        var tasks = new List<ArTask>();
        var linkedAnnotations = new HashSet<AnnotationData>();
        // Stays null unless some assignment's keyframes cannot be gathered.
        skippedAssignments = null;

        foreach (var annotation in Annotations.Values)
        {
            if (annotation.taskIds.IsNullOrEmpty())
            {
                linkedAnnotations.Add(annotation);
            }
        }

        foreach (var task in ProgrammeController.IncludedTasks)
        {
            if (dateRange.DoDatesOverlap(task) && task.StartDateTime != task.FinishDateTime)
            {
                var bimLinks = GatherBimLinks(task, modelNameToProjectObject);
                var resources = GatherResources(timeData, task, groundPosition, parentGuids, ref skippedAssignments);
                var hasAnnotation = false;
                foreach (var annotation in Annotations.Values)
                {
                    if (!annotation.taskIds.IsNullOrEmpty() && annotation.taskIds.Contains(task.UniqueId))
                    {
                        linkedAnnotations.Add(annotation);
                        hasAnnotation = true;
                    }
                }

                var hasPathData = false;
                foreach (var pathData in PathDataController.AllPaths.Values)
                {
                    var paths = pathData.TaskIds;
                    if (!paths.IsNullOrEmpty() && paths.Contains(task.UniqueId))
                    {
                        parentGuids.Add(pathData.GUID);
                        hasPathData = true;
                        break;
                    }
                }

                // bimLinks is null when nothing resolved. resources is null only when the task has
                // no assignments, so a task whose assignments all failed still qualifies through
                // an empty list.
                if (bimLinks != null || resources != null || hasAnnotation || hasPathData)
                {
                    tasks.Add(new ArTask(task.UniqueId, new DateTimePeriod(task), bimLinks, resources));
                }
            }
        }

        annotations = linkedAnnotations.ToArray();

        return tasks;
    }

    /// <summary>
    /// Links whose model is not in the map are skipped. The method returns null when no link
    /// produced entity ids.
    /// </summary>
    private static List<ArTaskBimLinks> GatherBimLinks(ProgrammeTask task, IDictionary<string, IProjectObject> modelNameToProjectObject)
    {
        if (!task.HasBimLinks) return null;
        List<ArTaskBimLinks> bimLinks = null;

        foreach (var links in task.BimLinks)
        {
            if (!modelNameToProjectObject.TryGetValue(links.ModelName, out var projectObject)) continue;
            CloneToManualLinks(links, ref bimLinks, projectObject);
        }

        return bimLinks;
    }

    /// <summary>
    /// Resolves a link's instances to entity ids and merges them into the entry for the same model
    /// and behaviour type, or appends a new sorted entry. The pooled set is released on every exit
    /// path. For example, an existing entry [3,7] merged with {5,7} becomes [3,5,7], stored in the
    /// existing list.
    /// </summary>
    public static void CloneToManualLinks(TaskBimLinks links, ref List<ArTaskBimLinks> bimLinks, IProjectObjectCommon projectObject)
    {
        // Get instance ids for link
        var instanceIds = links.GetLinkedInstances(projectObject);
        if (instanceIds.IsNullOrEmpty())
            return;

        // Get entity ids for instance ids
        var entityIds = ObjectPool.AcquireSet<int>();
        projectObject.ModelLinker.InstanceIdsToEntityIds(instanceIds, entityIds);
        if (entityIds.Count == 0)
        {
            ObjectPool.Release(entityIds);
            return;
        }

        // Merge with existing links if possible
        if (bimLinks != null)
        {
            foreach (var bimLink in bimLinks)
            {
                if (bimLink.ModelName != links.ModelName || bimLink.BehaviourType != links.BehaviourType) continue;
                // Taking the union in the set first keeps ids that are already present from being
                // duplicated when they are copied back.
                entityIds.UnionWith(bimLink.EntityIds);
                var ids = bimLink.EntityIds;
                ids.Clear();
                ids.AddRange(entityIds);
                ids.Sort();
                ObjectPool.Release(entityIds);
                return;
            }
        }

        // Add new link
        var sortedIds = new List<int>(entityIds);
        sortedIds.Sort();
        var arLinks = new ArTaskBimLinks(links.ModelName, links.BehaviourType, sortedIds);
        bimLinks ??= new List<ArTaskBimLinks>();
        bimLinks.Add(arLinks);

        ObjectPool.Release(entityIds);
    }

    /// <summary>
    /// For each assignment, a null keyframe result adds it to skippedAssignments. An exception is
    /// only logged, and the assignment is dropped without being marked as skipped. objectKeys stops
    /// the same prefab data from being added twice within one task.
    /// </summary>
    private List<ArResourceAssignment> GatherResources(ArViewTimeData timeData, ProgrammeTask task, Vector3 groundPosition, HashSet<string> parentGuids, ref List<ResourceTaskAssignment> skippedAssignments)
    {
        if (!task.HasResourceAssignments) return null;
        ResourceCache.AssertIsUpToDate();

        var resources = new List<ArResourceAssignment>();
        var objectKeys = ObjectPool.AcquireSet<string>();

        foreach (var resourceTaskAssignment in task.ResourceAssignments)
        {
            try
            {
                var keyFrameSets = resourceTaskAssignment.GatherKeyframes();
                if (keyFrameSets == null)
                {
                    skippedAssignments ??= new List<ResourceTaskAssignment>();
                    skippedAssignments.Add(resourceTaskAssignment);
                    continue;
                }

                // The keyframe sets are copied into an array, so the conversion step can replace
                // elements with clones.
                var keyframes = keyFrameSets.Values.ToArray();
                AddDefaultKeyframe(keyframes, resourceTaskAssignment);
                ConvertWorldPositionsRelativeToGround(keyframes, groundPosition, parentGuids);

                var resourceKey = resourceTaskAssignment.Resource.Guid;
                var resource = ResourceCache.TryGetResource(resourceTaskAssignment.Resource.Guid);
                // When the cached resource's object key starts with its name, the name replaces
                // the GUID as the key used for the prefab lookup and for ResourceGuid.
                if (resource?.ObjectKey != null && resource.ObjectKey.StartsWith(resource.Data.Name))
                {
                    resourceKey = resource.Data.Name;
                }
                var assignment = new ArResourceAssignment
                {
                    AssignmentGuid = resourceTaskAssignment.GUID,
                    ResourceGuid = resourceKey,
                    Keyframes = keyframes
                };

                if (PrefabDefinitions.TryGetDefinition(resourceKey, out var definition))
                {
                    assignment.BucketKey = definition.PrefabData.BucketKey;
                    assignment.ObjectKey = definition.PrefabData.ObjectName;

                    if (objectKeys.Add(assignment.ObjectKey))
                        (timeData.ResourcePrefabs ??= new List<ArResourcePrefabData>()).Add(new ArResourcePrefabData
                        {
                            ObjectKey = assignment.ObjectKey,
                            Version = definition.PrefabData.Version,
                            PivotMode = definition.PrefabData.PivotMode,
                            PivotOffset = definition.PrefabData.PivotOffset,
                            LocalPivotPosition = definition.PrefabData.LocalPivotPosition,
                            LocalPivotRotation = definition.PrefabData.LocalPivotRotation,
                        });
                }

                resources.Add(assignment);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"{exception.GetType().Name} thrown while gathering {resourceTaskAssignment.Resource}: {exception}");
            }
        }

        ObjectPool.Release(objectKeys);
        return resources;
    }

    /// <summary>
    /// Makes sure each keyframe set covers the assignment's start. A null set is replaced with an
    /// empty one. A set whose bounds are missing or exclude the start gets a keyframe at that time
    /// from the project object's transform. The project object is looked up lazily, once per call.
    /// If it is not found, each affected set is logged and left unchanged.
    /// </summary>
    private void AddDefaultKeyframe(KeyFrameSet[] keyFrameSets, ResourceTaskAssignment assignment)
    {
        var taskTime = assignment.StartDateTime;

        ProjectObjectData projectObject = null;

        for (var i = 0; i < keyFrameSets.Length; i++)
        {
            var keyframeSet = keyFrameSets[i];
            if (keyframeSet == null)
                keyFrameSets[i] = keyframeSet = new KeyFrameSet();

            var bounds = keyframeSet.Bounds;
            if (bounds == null || !bounds.Value.DoDatesContain(taskTime))
            {
                projectObject ??= FindProjectObject(assignment.GUID);
                if (projectObject == null)
                {
                    Debug.LogWarning($"Unable to find Project Object. Skipping {assignment}");
                    continue;
                }

                using (keyframeSet.GetChangeTracking())
                {
                    // Give no keyframes a default keyframe based on the object's pivot
                    keyframeSet.AddOrSet(new ResourceKeyFrame(taskTime, false, projectObject.Transform, null, -1, 0));
                }
            }
        }
    }

    /// <summary>
    /// Linear scan that returns the first match, or null.
    /// </summary>
    private ProjectObjectData FindProjectObject(string resourceTaskAssignmentGuid)
    {
        foreach (var projectObject in ProjectObjectDataController.ProjectObjects.Values)
        {
            if (projectObject.ResourceTaskAssignmentGuid == resourceTaskAssignmentGuid)
                return projectObject;
        }
        return null;
    }

    private static void ConvertWorldPositionsRelativeToGround(KeyFrameSet[] keyframes, Vector3 groundPosition, ISet<string> parentGuids)
    {
        for (var i = 0; i < keyframes.Length; i++)
        {
            ConvertWorldPositionsRelativeToGround(ref keyframes[i], groundPosition, parentGuids);
        }
    }

    /// <summary>
    /// Clones the set so the source keyframes stay unmodified, and swaps the clone into the
    /// caller's array through ref. Parent GUIDs are collected for GatherPaths. Unparented keyframes
    /// have the ground subtracted from TransformAfter. For example, ground (10,0,5) turns (12,1,5)
    /// into (2,1,0). A parented keyframe that directly follows a world-space one has its
    /// TransformBefore converted instead.
    /// </summary>
    private static void ConvertWorldPositionsRelativeToGround(ref KeyFrameSet keyframes, Vector3 groundPosition, ISet<string> parentGuids)
    {
        keyframes = keyframes.Clone();
        parentGuids.UnionWith(keyframes.ParentGuids);

        using (keyframes.GetChangeTracking())
        {
            // Starts at -1, so the first keyframe is treated as following a world-space keyframe.
            int lastParent = -1;

            for (var i = 0; i < keyframes.Count; i++)
            {
                var keyframe = keyframes[i];
                var keyframeEdited = false;

                // No parent -- everything is in world space
                if (keyframe.ParentIndex < 0)
                {
                    var world = keyframe.TransformAfter.Position.ToWorldPosition();
                    world -= groundPosition;
                    keyframe.TransformAfter.Position = new VbPosition(world.x, world.y, world.z);
                    keyframeEdited = true;

                    if (lastParent < 0)
                    {
                        // With no parented keyframe before it, the before state is set to the
                        // converted after state so the two match.
                        keyframe.TransformBefore = keyframe.TransformAfter;
                    }
                }
                // Initial world keyframe
                else if (lastParent < 0)
                {
                    var world = keyframe.TransformBefore.Position.ToWorldPosition();
                    world -= groundPosition;
                    keyframe.TransformBefore.Position = new VbPosition(world.x, world.y, world.z);
                    keyframeEdited = true;
                }

                if (keyframeEdited)
                {
                    keyframes.SetRaw(i, keyframe);
                }

                lastParent = keyframe.ParentIndex;
            }
        }
    }

    /// <summary>
    /// Resolves the GUIDs collected while gathering tasks. GUIDs missing from AllPaths are skipped.
    /// Returns null when nothing resolves, and the list order follows the set's enumeration.
    /// </summary>
    private List<ArPathData> GatherPaths(HashSet<string> parentGuids, Vector3 groundPosition)
    {
        if (parentGuids.IsNullOrEmpty()) return null;
        var paths = new List<ArPathData>();

        foreach (var parentGuid in parentGuids)
        {
            if (PathDataController.AllPaths.TryGetValue(parentGuid, out var pathData))
            {
                paths.Add(ARPathDataConverter.PathToAr(pathData, groundPosition));
            }
        }

        return paths.Count == 0 ? null : paths;
    }

    /// <summary>
    /// Each entry is cloned before its anchor is shifted, so the stored annotation keeps its world
    /// position.
    /// </summary>
    private void CloneAnnotations(AnnotationData[] annotations, Vector3 groundPosition)
    {
        if (annotations == null) return;

        for (var i = 0; i < annotations.Length; i++)
        {
            var annotationData = annotations[i].CloneData();
            var world = annotationData.anchorPos.ToWorldPosition() - groundPosition;
            annotationData.anchorPos = new VbPosition(world.x, world.y, world.z);
            annotations[i] = annotationData;
        }
    }

    #endregion
}
