/*
 * Places a linked resource into the scene for the active task, first making sure the programme
 * data has a resource and a task assignment for it. The public entry point either creates a new
 * programme resource and appends it to the task, or reuses the existing one through AssignToTask,
 * which may move an instance already placed and stop there. In every other case a project object
 * is instantiated that carries the assignment GUID. The assignment GUID of a newly created
 * resource is remembered so the next task-assignment event can select it when nothing else is
 * selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELSANIA;

namespace Lorsania.Builder
{
	public class ResourceInstantiationController : IResourceInstantiationController, IDisposable
	{
		public readonly IPreferences Preferences;
		public readonly IActiveTask ActiveTask;
		public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeDataController;
		public readonly IProjectObjectManager ProjectObjectManager;
		public readonly VALVIDEX.Controller.IProgrammeDataEventController ProgrammeDataEventController;
		public readonly VALVIDEX.Placement.IResourceProjectObjectController ResourceProjectObjectController;
		public readonly IProjectTimeline ProjectTimeline;
		public readonly IWorkZoneDataController WorkZoneDataController;
		public readonly ISelection Selection;

		/// <summary>
		/// Set by CreateProgrammeResource and cleared by the first OnTaskAssignedResources call
		/// that follows, whether or not a match was selected.
		/// </summary>
		private string _autoSelectAssignmentGUID;

		/// <summary>
		/// Set when AssignToTask moved an existing instance, so no new instance is created.
		/// </summary>
		private bool _movedExistingInstance;

		public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters(nameof(ResourceInstantiationController));

		public ResourceInstantiationController(
			IPreferences preferences,
			IActiveTask activeTask,
			VALVIDEX.Controller.IProgrammeDataController programmeDataController,
			IProjectObjectManager projectObjectManager,
			VALVIDEX.Controller.IProgrammeDataEventController programmeDataEventController,
			VALVIDEX.Placement.IResourceProjectObjectController resourceProjectObjectController,
			IProjectTimeline projectTimeline,
			IWorkZoneDataController workZoneDataController,
			ISelection selection)
		{
			this.Preferences = preferences;
			this.ActiveTask = activeTask;
			this.ProgrammeDataController = programmeDataController;
			this.ProjectObjectManager = projectObjectManager;
			this.ProgrammeDataEventController = programmeDataEventController;
			this.ResourceProjectObjectController = resourceProjectObjectController;
			this.ProjectTimeline = projectTimeline;
			this.WorkZoneDataController = workZoneDataController;
			this.Selection = selection;

			ProgrammeDataEventController.OnTaskAssignedResources += OnTaskAssignedResources;
		}

		public void Dispose()
		{
			ProgrammeDataEventController.OnTaskAssignedResources -= OnTaskAssignedResources;
		}

		/// <summary>
		/// Instantiates a ProjectObject for the resource given the matained bucket path, e.g a glTF bucket object.
		/// </summary>
		public void InstantiateProjectObject(TELSANIA.Resources.LinkedResource resource, Vector3 worldPosition, string workZoneGUID = null)
		{
			// Holds an undo/redo context open until the method returns; the helpers below open
			// theirs in the same way.
			using var undoRedoContext = UndoRedoGroup.OpenFirstContext();

			Logger.IfEnabled?.LogFormat(resource, $"Instantiating at {worldPosition}" + (workZoneGUID == null ? " with no Work Zone" : " in Work Zone " + workZoneGUID));

			PrefabDefinition prefabData = resource.ResourceData as PrefabDefinition;
			// A resource needs a prefab definition, a bucket address or a library address; with
			// none of the three, nothing is created.
			if (prefabData == null && !resource.HasBucketAddress && !resource.HasLibraryAddress)
			{
				Debug.LogWarning($"Can't instantiate a resource '{resource.Name}' without a BucketObject or Path or PrefabDefinition.");
				return;
			}

			// Every placement is tied to a task assignment, so nothing happens without an active
			// task.
			var task = ActiveTask.Value;
			if (task == null)
			{
				Logger.IfEnabled?.LogFormat(resource, $"No current task");
				return;
			}

			string assignmentGUID;
			// Reset on each call so the previous call's result does not carry over into this one.
			_movedExistingInstance = false;
			if (resource.ProgrammeResource == null)
			{
				CreateProgrammeResource(resource, task, out assignmentGUID);
			}
			else
			{
				AssignToTask(resource, task, worldPosition, workZoneGUID, out assignmentGUID);
				if (_movedExistingInstance)
					return;
			}

			// Instantiate ProjectObject
			VbTransform transform = new VbTransform(worldPosition.ToVbPosition(), new VbRotation((double)Preferences.DefaultObjectRotation.Value, 0, 0));
			InstantiateProjectObject(resource, prefabData, transform, assignmentGUID);
		}

		private void CreateProgrammeResource(TELSANIA.Resources.LinkedResource resource, VALVIDEX.Controller.ProgrammeTask task, out string assignmentGUID)
		{
			using var undoRedoContext = UndoRedoGroup.OpenFirstContext();

			Logger.IfEnabled?.LogFormat(resource, "No ProgrammeResource, creating a new one.");

			ProjectTimeline.CurrentDateTime.Value = (DateTime)task.StartDateTime;

			// The resource is created first and then appended to the task, which yields the
			// assignment GUID the new project object will carry.
			var createData = new ProgrammeResourceCreateData(resource.ResourceData, task);
			ProgrammeDataController.CreateResource(createData);
			ProgrammeDataController.TaskAppendResource(task, createData, out assignmentGUID);

			_autoSelectAssignmentGUID = assignmentGUID;


			// Empties the selection so that OnTaskAssignedResources, which acts only on an empty
			// selection, can select the new assignment.
			Selection.Clear();
		}

		/// <summary>
		/// Whatever way the resource is instantiated, ensure it is assigned to the task, and is assigned a position.
		/// </summary>
		private void AssignToTask(TELSANIA.Resources.LinkedResource resource, VALVIDEX.Controller.ProgrammeTask task, Vector3 worldPosition, string workZoneGUID, out string assignmentGUID)
		{
			using var undoRedoContext = UndoRedoGroup.OpenFirstContext();

			var programmeResource = resource.ProgrammeResource;

			// Move to beginning to make instantiated visible
			ProjectTimeline.CurrentDateTime.Value = programmeResource.Dates.GetStart(task);

			// If there's already an assignment & instance, just move it.
			var taskAssignment = programmeResource.GetTaskAssignment(task);
			// Worked case: an assignment with amount 2 reuses its GUID; if no instance can be
			// moved, control passes both later branches and a new instance is created with that
			// GUID.
			if (taskAssignment != null && taskAssignment.Amount > 0)
			{
				Logger.IfEnabled?.LogFormat(resource, "Existing task assignment: " + taskAssignment);
				assignmentGUID = taskAssignment.GUID;
				if (ResourceProjectObjectController.TryMoveExistingInstance(assignmentGUID, worldPosition))
				{
					Logger.IfEnabled?.LogFormat(resource, "Moved existing instance");
					_movedExistingInstance = true;
					return;
				}

				// There's no instance, so we'll create one below.
				Logger.IfEnabled?.LogFormat(resource, "No existing instance was found");
			}
			else
			{
				// Once a resource has been instantiated, increment count so it stays in the list in next query.
				if (programmeResource.Allocation.Count <= 0)
				{
					Logger.IfEnabled?.LogFormat(resource, $"Increasing mobilization count to 1 (from {programmeResource.Allocation.Count})");
					ProgrammeResourceUpdateData updateData = new ProgrammeResourceUpdateData();
					updateData.CopyFrom(resource.ResourceData, resource.ProgrammeResource);
					updateData.Allocation.Count = 1;
					ProgrammeDataController.UpdateResource(updateData);
				}
			}

			// The work zone reaches the programme data only here; with no assignment, a new one is
			// appended and its GUID returned.
			if (taskAssignment == null)
			{
				Logger.IfEnabled?.LogFormat(resource, $"Assigning to task: {task}");

				// Add to programme task
				ProgrammeDataController.TaskAppendResource(task, programmeResource, out assignmentGUID, workZoneGuid: workZoneGUID);
				return;
			}

			assignmentGUID = taskAssignment.GUID;
			// An assignment with a zero or negative amount is kept but raised to 1, e.g. amount 0
			// becomes 1, and the task's full assignment list is resubmitted through a pooled list
			// that is released afterwards.
			if (taskAssignment.Amount <= 0)
			{
				List<VALVIDEX.Controller.ResourceTaskAssignment> assignments = ObjectPool.AcquireList<VALVIDEX.Controller.ResourceTaskAssignment>();
				Logger.IfEnabled?.LogFormat(resource, $"Setting allocation count to 1 (from {taskAssignment.Amount})");
				taskAssignment.Amount = 1;
				assignments.AddRange(task.ResourceAssignments);
				ProgrammeDataController.TaskAssignResources(task, assignments);
				ObjectPool.Release(assignments);
				return;
			}
		}

		/// <summary>
		/// Builds the data either from the prefab definition, with HasAssetData false, or from the
		/// resource data itself, whose Guid serves as both identifier and model URN and whose Path
		/// is the bucket key. Both link back to the task through the assignment GUID and are not
		/// terrain cutting.
		/// </summary>
		private void InstantiateProjectObject(TELSANIA.Resources.LinkedResource resource, PrefabDefinition prefabDefinition, VbTransform transform, string assignmentGUID)
		{
			if (prefabDefinition != null)
			{
				Logger.IfEnabled?.LogFormat(resource, "Instantiating Prefab");
				var prefabData = prefabDefinition.PrefabData;
				ProjectObjectDataPrefab data = new ProjectObjectDataPrefab(prefabData.ModelFileName);
				data.Transform = transform;
				data.DefinitionGUID = prefabData.GUID;
				data.ModelUrn = prefabData.ModelUrn;
				data.ModelBucketKey = prefabData.BucketKey;
				data.ModelObjectName = prefabData.ObjectName;
				data.HasAssetData = false;
				data.DataSourceName = prefabData.DataSourceName;
				data.ResourceTaskAssignmentGuid = assignmentGUID;
				data.IsTerrainCutting = false;
				ResourceProjectObjectController.Instantiate(data);
			}
			else
			{
				Logger.IfEnabled?.LogFormat(resource, "Instantiating Resource");
				ProjectObjectData data = new ProjectObjectData(resource.ResourceData.Guid);
				data.Transform = transform;
				data.ModelUrn = resource.ResourceData.Guid;
				data.ModelBucketKey = resource.ResourceData.Path;
				data.ModelObjectName = resource.ResourceData.ModelFileName;
				data.HasAssetData = true;
				data.DataSourceName = "Lorsania.Resources";
				data.ResourceTaskAssignmentGuid = assignmentGUID;
				data.IsTerrainCutting = false;
				ResourceProjectObjectController.Instantiate(data);
			}
		}

		/// <summary>
		/// Workaround to re-set the selection of the instantiated resource maybe because the selection of the task's resources was cleared by the Task Assignment above.
		/// If the instantiated resource is not selected, it disqualifies it's ProjectObject from being carried to the next task. One of several selection issues.
		/// </summary>
		private void OnTaskAssignedResources(VALVIDEX.Controller.ProgrammeTask task, HashSet<VALVIDEX.Controller.ResourceTaskAssignment> assignments)
		{
			// Acts only once after a creation; the GUID is cleared below even when the selection
			// was not empty or no assignment matched.
			if (_autoSelectAssignmentGUID == null)
				return;

			if (Selection.Count == 0)
			{
				foreach (var assignment in assignments)
				{
					if (assignment.GUID == _autoSelectAssignmentGUID)
					{
						Selection.SetContents(assignment);
						break;
					}
				}
			}

			_autoSelectAssignmentGUID = null;
		}
	}
}
