/*
 * Edits resource-to-task assignments through the programme data controller. Each public method
 * opens an undo/redo group context for the length of the call. A task's assignments are changed by
 * copying its current list into a pooled list, editing the copy, and passing the whole list back
 * with TaskAssignResources. RemoveResource and AssignmentRemoveInstances build on the other
 * methods from inside their own open context.
 */
using System.Collections.Generic;
using TELSANIA;
using TELSANIA.Resources;
using VALVIDEX.Controller;
using VALVIDEX.Placement;

public class ResourceTaskAssignments : IResourceTaskAssignments
{
	public readonly IProgrammeDataController ProgrammeDataController;
	public readonly IResourceProjectObjectController ResourceProjectObjectController;

	public ResourceTaskAssignments(IProgrammeDataController programmeDataController, IResourceProjectObjectController resourceProjectObjectController)
	{
		ProgrammeDataController = programmeDataController;
		ResourceProjectObjectController = resourceProjectObjectController;
	}

	public void AssignmentRemoveInstances(ResourceTaskAssignment assignment, ICollection<ResourceInstance> instances)
	{
		using var context = UndoRedoGroup.OpenFirstContext();
		
		// Remove all instances.
		foreach (ResourceInstance instance in instances)
		{
			// Removes the keyframes stored for each instance, identified by its index.
			ProgrammeDataController.TaskResourceRemoveInstanceKeyFrames(assignment, instance.Index);
		}
		
		// Reduce allocation count.
		TaskChangeAllocation(assignment, -instances.Count);
	}

	public void RemoveResource(ProgrammeResource resource)
	{
		using var context = UndoRedoGroup.OpenFirstContext();
		
		// Deallocate all assignments.
		foreach (ResourceTaskAssignment assignment in resource.TaskAssignments)
		{
			// Each assignment is taken off its task, which also removes its project instance by
			// GUID, before the resource itself is removed.
			TaskRemoveResource(assignment);
		}
		
		ProgrammeDataController.RemoveResource(resource as ProgrammeResourceCreateData);
	}
	
	public void TaskChangeAllocation(ResourceTaskAssignment assignment, int allocationChange)
	{
		using var context = UndoRedoGroup.OpenFirstContext();

		List<ResourceTaskAssignment> list = ObjectPool.AcquireList<ResourceTaskAssignment>();
		
		// Back up existing list.
		ProgrammeTask task = assignment.Task;
		list.AddRange(task.ResourceAssignments);
		
		// Modify allocation.
		ResourceTaskAssignment modified = assignment.Clone();
		// For example, Amount 5 with allocationChange -2 gives 3 on the clone, while the original
		// keeps 5.
		modified.Amount += allocationChange;
			
		// The clone takes the original's slot, so the order of the task's assignments is kept.
		list[list.IndexOf(assignment)] = modified;
		
		ProgrammeDataController.TaskAssignResources(task, list);
		// The pooled list is released only after TaskAssignResources has returned.
		ObjectPool.Release(list);
	}

	public void TaskRemoveResource(ResourceTaskAssignment assignment)
	{
		using var context = UndoRedoGroup.OpenFirstContext();
		
		List<ResourceTaskAssignment> tempAssignments = ObjectPool.AcquireList<ResourceTaskAssignment>();
		
		ProgrammeTask task = assignment.Task;
		
		tempAssignments.AddRange(task.ResourceAssignments);
		// Only this assignment is dropped; the task's other assignments are passed back unchanged.
		tempAssignments.Remove(assignment);
		ProgrammeDataController.TaskAssignResources(task, tempAssignments);
		// The removed assignment's project object is looked up by its GUID.
		ResourceProjectObjectController.RemoveExistingInstance(assignment.GUID);
		ObjectPool.Release(tempAssignments);
	}
}
