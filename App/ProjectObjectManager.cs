/*
 * Keeps the registry of loaded project objects: a list of all of them, a sublist of those with a
 * BIM properties handler, and a map from each object's data to the object. Add and Remove keep the
 * three in step. Lookups use the map, or scan the list by GUID, bucket and file keys, resource
 * task assignment GUID, or closest model-name match. It also forwards dithering to every
 * registered object and can tear them all down at once.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Api.Forge.OSS;

public class ProjectObjectManager : IProjectObjectManager
{
    public readonly IProjectObjectDataController ProjectObjectDataController;
    public List<IProjectObject> ProjectObjects { get; } = new List<IProjectObject>();

    /// <summary>
    /// Interface callers get a read-only view of the same list; the public property still exposes
    /// it as mutable.
    /// </summary>
    IReadOnlyList<IProjectObject> IProjectObjectManager.ProjectObjects => ProjectObjects;

    private List<IProjectObject> BimInstances { get; } = new List<IProjectObject>();
    
    IReadOnlyList<IProjectObject> IProjectObjectManager.BimInstances => BimInstances;

    /// <summary>
    /// Keyed by the data instance, so each data can map to one object at a time.
    /// </summary>
    private readonly Dictionary<ProjectObjectData, IProjectObject> DataToProjectObject = 
        new Dictionary<ProjectObjectData, IProjectObject>();

    public ProjectObjectManager(IProjectObjectDataController projectObjectDataController)
    {
        ProjectObjectDataController = projectObjectDataController;
    }

    /// <summary>
    /// Nothing to start: the objects the data controller holds when it is built are loaded together once the project's
    /// GIS data is set up (ProjectObjectController.LoadProjectObjects), those created later as they come.
    /// </summary>
    public void Initialize()
    {
    }

    public void Add(IProjectObject projectObject)
    {
        ProjectObjects.Add(projectObject);
        // Adding an object whose data is already registered throws ArgumentException from the
        // dictionary.
        DataToProjectObject.Add(projectObject.Data, projectObject);
        
        // Only objects with a BIM properties handler enter BimInstances; Remove tests the same
        // condition.
        if (projectObject.BimPropertiesHandler != null) BimInstances.Add(projectObject);
    }

    public void Remove(IProjectObject projectObject)
    {
        ProjectObjects.Remove(projectObject);
        DataToProjectObject.Remove(projectObject.Data);
        
        if (projectObject.BimPropertiesHandler != null) BimInstances.Remove(projectObject);
    }

    public bool TryGetProjectObject(ProjectObjectData data, out IProjectObject projectObject)
    {
        return DataToProjectObject.TryGetValue(data, out projectObject);
    }

    public bool TryGetProjectObject(string guid, out IProjectObject projectObject)
    {
        // Unlike the data overload, this scans the list, matching on Data.GUID.
        var result = FindWithGuid(guid);
        
        projectObject = result;

        return result != null;
    }

    public bool TryFindProjectObject(ModelName modelName, out IProjectObject projectObject)
    {
        // Keeps the object with the smallest CalculateDifferenceTo result; equal differences are
        // skipped, so ties keep the earlier object, e.g. differences 4, 2, 2 pick the second.
        var lowestDifference = int.MaxValue;
        projectObject = null;
        foreach (var instance in ProjectObjects)
        {
            var difference = instance.Data.ModelFileName.CalculateDifferenceTo(modelName);

            if (lowestDifference <= difference) continue;
            
            lowestDifference = difference;
            projectObject = instance;
        }

        return !projectObject.IsNullOrDestroyed();
    }
    
    public bool TryFindAllProjectObjects(ModelName modelName, out List<IProjectObject> projectObjects)
    {
        // Unlike TryFindProjectObject, MatchesName must hold, and every match is returned in list
        // order.
        projectObjects = ProjectObjects.FindAll(projectObject =>
            projectObject.Data.ModelFileName.MatchesName(modelName));
        
        return projectObjects.Count > 0;
    }
    
    public IProjectObject FindProjectObject(BucketObject bucket)
    {
        foreach (var projectObject in ProjectObjects)
        {
            var data = projectObject.Data;
            // Both the bucket key and the full file name must equal the bucket object's keys;
            // objects without data are skipped.
            if (data != null && 
                data.ModelBucketKey == bucket.bucketKey && 
                data.ModelFileName.Full == bucket.objectKey)
            {
                return projectObject;
            }
        }
        return null;
    }
    
    public IProjectObject FindWithGuid(string guid)
    {
        // First match in list order, or null if none.
        return ProjectObjects.Find(projectObject => projectObject.Data.GUID == guid);
    }
    
    public IProjectObject FindWithResourceTaskAssignmentGuid(string resourceTaskAssignmentGuid)
    {
        return ProjectObjects.Find(projectObject => projectObject.Data.ResourceTaskAssignmentGuid == resourceTaskAssignmentGuid);
    }

    public bool TryFindProjectObjectData(string guid, out ProjectObjectData data)
    {
        // Live data is searched before removed data, so a GUID present in both resolves to the
        // live entry.
        return ProjectObjectDataController.ProjectObjects.TryGetValue(guid, out data) ||
               ProjectObjectDataController.RemovedProjectObjects.TryGetValue(guid, out data);
    }

    public void RemoveAll()
    {
        // Iterates a copy because Remove shrinks ProjectObjects; each object is unregistered
        // before being told it was removed.
        var projectObjects = ProjectObjects.ToArray();
        for (int i = 0, count = projectObjects.Length; i < count; i++)
        {
            Remove(projectObjects[i]);
            projectObjects[i].Removed();
        }
    }

    public void Dither(int priority, HashSet<IProjectObject> dithered)
    {
        for (int i = 0, count = ProjectObjects.Count; i < count; i++)
        {
            var instance = ProjectObjects[i];

            var isDithered = dithered.Contains(instance);

            // At this priority, members of dithered are switched on and every other object is
            // switched off.
            instance.SetDithered(priority, isDithered);
        }
    }

    public void UnDitherAll(int priority)
    {
        for (int i = 0, count = ProjectObjects.Count; i < count; i++)
        {
            var instance = ProjectObjects[i];

            // Undithering goes through the object's ModelLinker, not SetDithered.
            instance.ModelLinker.UnDither(priority);
        }
    }

}
