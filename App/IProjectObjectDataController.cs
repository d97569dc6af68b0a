/*
 * Nullable annotations are on for this contract. Objects are held in two dictionaries,
 * ProjectObjects and RemovedProjectObjects. Most setters take a nullable ProjectObjectData along
 * with optional success and failure callbacks.
 */
#nullable enable
using System;
using System.Collections.Generic;

/// <summary>
/// The current project's objects (BIMs, prefabs, automations), kept in step with "object" events.
/// </summary>
public interface IProjectObjectDataController
{
    delegate void ObjectTransformedDelegate(ProjectObjectData data, bool ignore);

    IDictionary<string, ProjectObjectData> ProjectObjects { get; }
    IDictionary<string, ProjectObjectData> RemovedProjectObjects { get; }

    event Action<ProjectObjectData> OnProjectObjectCreated;
    event ObjectTransformedDelegate OnProjectObjectTransformed;
    event Action<ProjectObjectData> OnProjectObjectRemoved;
    event Action<ProjectObjectData> OnProjectObjectTerrainCuttingSet;
    event Action<ProjectObjectData, bool> OnProjectObjectGeoLocationSet;

    void AddProjectObject(ProjectObjectData data);
    /// <summary>
    /// Create takes its callbacks in failure-then-success order, unlike the setters below, which
    /// take onSuccess first.
    /// </summary>
    void Create<T>(T data, Action onFailure, Action<IEvent> onSuccess) where T : ProjectObjectCreateData;
    void SetTransform(VbTransform transform, ProjectObjectData? projectObjectData, Action<IEvent>? onSuccess, Action? onFailure);
    /// <summary>
    /// Takes an undo-redo controller in place of callbacks; null is allowed for both it and the
    /// object.
    /// </summary>
    void SetRemoved(bool removed, ProjectObjectData? projectObjectData, IUndoRedoEventSourcedController? undoRedo);
    void SetTerrainCutting(bool set, ProjectObjectData? projectObjectData, Action<IEvent>? onSuccess, Action? onFailure);
    void SetGeoLocation(GeoLocatorData geoLocatorData, ProjectObjectData? projectObjectData, Action<IEvent>? onSuccess, Action? onFailure);
    /// <summary>
    /// Here the prefab data may be null, but relinkableData may not.
    /// </summary>
    void SetPrefabObjectRelink(ProjectObjectDataPrefab? prefabData, ProjectObjectData relinkableData, Action<IEvent>? onSuccess, Action? onFailure);
}
