/*
 * Turns prefab definition creation and deletion into events sent through the event sourcing API,
 * keyed by the definition's guid. Deletion also removes the project object of each listed
 * instance. It then removes the programme resources that are linked to those instances through
 * their task assignments.
 */
using System;
using System.Collections.Generic;
using VALVIDEX;
using VALVIDEX.Api;
using VALVIDEX.Controller;
using VALVIDEX.Placement;
using TELSANIA.Resources;

public class PrefabDefinitionsCreateController : IPrefabDefinitionsCreateController
{
	public readonly IResourceTaskAssignments ResourceTaskAssignments;
	public readonly IEventSourcingApi EventSourcing;
	public readonly IProgrammeDataController ProgrammeDataController;
	public readonly IResourceProjectObjectController ResourceProjectObjectController;

	public PrefabDefinitionsCreateController(
			IResourceTaskAssignments resourceTaskAssignments,
			IEventSourcingApi eventSourcing,
			IProgrammeDataController programmeDataController,
			IResourceProjectObjectController resourceProjectObjectController)
	{
		ResourceTaskAssignments = resourceTaskAssignments;
		EventSourcing = eventSourcing;
		ProgrammeDataController = programmeDataController;
		ResourceProjectObjectController = resourceProjectObjectController;
	}
		
		
	public PrefabDefinitionCreateData Create(VbTransform transform, VbVector3 scale, PivotMode pivotMode,
		VbVector3 localPivotPosition, VbQuaternion localPivotRotation, string modelFileName, string modelUrn,
		string bucketKey, string objectName, bool hasAssetData, bool isTerrainCutting, string dataSourceName, string resourceTaskAssignmentGuid,
		string displayName, string parentId, List<int> entityIds, Action<IEvent> onSuccess, Action onFailure)
	{
		// A fresh guid identifies the new definition and is the key the create event is sent
		// under.
		var guid = Guid.NewGuid().ToString();
		var data = new PrefabDefinitionCreateData(guid, transform, scale, pivotMode, localPivotPosition, localPivotRotation, modelFileName, modelUrn, bucketKey,
			objectName, hasAssetData, isTerrainCutting, dataSourceName, resourceTaskAssignmentGuid, displayName, parentId, entityIds);
		EventSourcing.SendEvent(guid, data, onSuccess, onFailure);
		// Returns the same data that was sent, so the caller holds the guid and fields of the new
		// definition.
		return data;
	}
		
	public void Delete(PrefabDefinition definition, List<PrefabInstance> instances, Action<IEvent> onSuccess, Action onFailure)
	{
		PrefabDefinitionDeleteData data = new PrefabDefinitionDeleteData(true);
		EventSourcing.SendEvent(definition.Guid, data, onSuccess, onFailure);

		// A set is used so a resource shared by several instances is removed only once.
		var resourcesToRemove = ObjectPool.AcquireSet<ProgrammeResource>();
		// This is null when there is no current programme; the instance objects are then still
		// removed, but no resources are.
		var resourceTaskAssignment = ProgrammeDataController.CurrentProgramme?.ResourceTaskAssignments;
		foreach (var instance in instances)
		{
			string guid = instance.Data.ResourceTaskAssignmentGuid;
			// Runs before the assignment lookup, so each instance's object is removed even when it
			// has no assignment.
			ResourceProjectObjectController.RemoveExistingInstance(guid);

			if (resourceTaskAssignment is null || !resourceTaskAssignment.TryGetValue(guid, out var assignment))
				continue;
				
			resourcesToRemove.Add(assignment.Resource);
		}
			
		foreach (var resource in resourcesToRemove)
		{
			ResourceTaskAssignments.RemoveResource(resource);
		}
		ObjectPool.Release(resourcesToRemove);
	}
}
