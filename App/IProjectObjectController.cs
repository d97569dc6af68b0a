/*
 * Declares loading, reloading and removing project objects from their data. Data-level events fire
 * while loading, on failure and on removal; object-level events fire for loaded objects being
 * removed, keyframed or transformed. AllProjectObjectsLoaded is an eventful flag.
 */
using System;
using VALVIDEX.Api.Forge.OSS;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Reports the object, its source data and a success flag. OnLoadComplete has the same signature,
/// so it can be passed as this delegate.
/// </summary>
public delegate void LoadCompleteDelegate(IProjectObject projectObject, ProjectObjectData data, bool success);

public interface IProjectObjectController
{
    EventfulValue<bool> AllProjectObjectsLoaded { get; }

    event Action<IProjectObject> OnProjectObjectLoaded;
    event Action<IProjectObject> OnProjectObjectRemoved;
    event Action<IProjectObject> OnProjectObjectKeyframed;
    event Action<IProjectObject> OnProjectObjectTransformed;
    event Action<IProjectObject> OnProjectObjectTransforming;
    event Action<ProjectObjectData> OnProjectObjectLoading;
    event Action<ProjectObjectData> OnProjectObjectLoadingFailed;
    event Action<ProjectObjectData> OnProjectObjectLoadingRemoved;

    void LoadProjectObject(ProjectObjectData data);

    void LoadProjectObject(ProjectObjectData data, LoadCompleteDelegate loadCompleteDelegate);

    void OnLoadComplete(IProjectObject projectObject, ProjectObjectData data, bool success);

    void ReloadProjectObjectData(ProjectObjectData data);

    void RemoveProjectObjectData(ProjectObjectData data, IUndoRedoEventSourcedController undoRedo);
}
