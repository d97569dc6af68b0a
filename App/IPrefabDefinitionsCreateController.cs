/*
 * Creates and deletes prefab definitions from model, transform and pivot data, and reports the
 * outcome through a success callback that takes an event or a failure callback that carries no
 * detail.
 */
using System;
using System.Collections.Generic;

public interface IPrefabDefinitionsCreateController
{
    /// <summary>
    /// Both returns creation data and takes callbacks, so the returned data and the reported
    /// outcome come through separate paths.
    /// </summary>
    public PrefabDefinitionCreateData Create(
        VbTransform transform,
        VbVector3 scale,
        PivotMode pivotMode,
        VbVector3 localPivotPosition,
        VbQuaternion localPivotRotation,
        string modelFileName,
        string modelUrn,
        string bucketKey,
        string objectName,
        bool hasAssetData,
        bool isTerrainCutting,
        string dataSourceName,
        string resourceTaskAssignmentGuid,
        string displayName,
        string parentId,
        List<int> entityIds,
        Action<IEvent> onSuccess,
        Action onFailure);

    /// <summary>
    /// The caller passes in the definition's instances; GetInstances on IPrefabInstances gives such
    /// a list.
    /// </summary>
    public void Delete(
        PrefabDefinition definition,
        List<PrefabInstance> instances,
        Action<IEvent> onSuccess,
        Action onFailure);
}
