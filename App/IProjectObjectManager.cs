/*
 * Declares the lists of project objects and BIM instances. It also declares add and remove calls,
 * lookups by GUID, bucket object, resource task assignment GUID, model name or data, and dithering
 * grouped by priority.
 */
using System.Collections.Generic;
using VALVIDEX.Api.Forge.OSS;
using UnityEngine;
using UnityEngine.Rendering;

public interface IProjectObjectManager
{
    IReadOnlyList<IProjectObject> ProjectObjects { get; }
    IReadOnlyList<IProjectObject> BimInstances { get; }

    /// <summary>
    /// Raises the created event for the objects already known, so listeners load them.
    /// </summary>
    void Initialize();

    void Add(IProjectObject projectObject);

    /// <summary>
    /// UnDitherAll takes the same priority, so dithering can be undone one priority at a time.
    /// </summary>
    void Dither(int priority, HashSet<IProjectObject> dithered);

    IProjectObject FindProjectObject(BucketObject bucket);
    IProjectObject FindWithGuid(string guid);
    IProjectObject FindWithResourceTaskAssignmentGuid(string resourceTaskAssignmentGuid);

    void Remove(IProjectObject projectObject);
    void RemoveAll();

    bool TryFindProjectObject(ModelName modelName, out IProjectObject projectObject);
    /// <summary>
    /// Returns every match for a model name, where TryFindProjectObject returns one.
    /// </summary>
    bool TryFindAllProjectObjects(ModelName modelName, out List<IProjectObject> projectObjects);
    bool TryGetProjectObject(ProjectObjectData data, out IProjectObject projectObject);
    bool TryGetProjectObject(string guid, out IProjectObject projectObject);
    bool TryFindProjectObjectData(string guid, out ProjectObjectData data);

    void UnDitherAll(int priority);
}
