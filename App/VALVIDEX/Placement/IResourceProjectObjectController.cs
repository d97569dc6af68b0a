/*
 * Creates project objects from data or prefab data. It also moves or removes existing instances by
 * resource task assignment GUID, and a move reports success as a bool.
 */
using UnityEngine;

namespace VALVIDEX.Placement
{
    public interface IResourceProjectObjectController
    {
        void Instantiate(ProjectObjectData data);
        void Instantiate(ProjectObjectDataPrefab data);
        bool TryMoveExistingInstance(string resourceTaskAssignmentGuid, Vector3 worldPosition);
        void RemoveExistingInstance(string resourceTaskAssignmentGuid);
    }
}
