/*
 * Keeps three selections (programme resources, resource instances and resource data) in step with
 * changes to the objects they hold. While an item is selected, the controller listens to its
 * removal and change events, and deselecting unsubscribes again. Dispose detaches from the
 * selections themselves. A removed object is dropped from its selection. A removed assignment
 * moves the selection up to its resource. An assignment of a selected resource on the active task
 * selects that assignment's instances.
 */
using System;
using System.Linq;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using Zenject;

public class ResourceEventSelectionController : IDisposable
{
	public readonly IProgrammeResourceSelection ProgrammeResourceSelection;
	public readonly IResourceInstanceSelection ResourceInstanceSelection;
	public readonly IResourceDataSelection ResourceDataSelection;
	public readonly IActiveTask ActiveTask;
	
	public ResourceEventSelectionController(IProgrammeResourceSelection programmeResourceSelection, IResourceInstanceSelection resourceInstanceSelection, IResourceDataSelection resourceDataSelection, IActiveTask activeTask)
	{
		this.ProgrammeResourceSelection = programmeResourceSelection;
		this.ResourceInstanceSelection = resourceInstanceSelection;
		this.ResourceDataSelection = resourceDataSelection;
		this.ActiveTask = activeTask;
		
		// Each selection gets the OnSelect/OnDeselect overloads that match its item type.
		ProgrammeResourceSelection.AddEvents(OnSelect, OnDeselect);
		ResourceInstanceSelection.AddEvents(OnSelect, OnDeselect);
		ResourceDataSelection.AddEvents(OnSelect, OnDeselect);
	}
	
	public void Dispose()
	{
		ProgrammeResourceSelection.RemoveEvents(OnSelect, OnDeselect);
		ResourceInstanceSelection.RemoveEvents(OnSelect, OnDeselect);
		ResourceDataSelection.RemoveEvents(OnSelect, OnDeselect);
	}
	
	private void OnSelect(ProgrammeResource resource)
	{
		resource.OnRemoved += OnRemoved;
		resource.OnAssigned += OnAssigned;
	}
	
	private void OnDeselect(ProgrammeResource resource)
	{
		resource.OnRemoved -= OnRemoved;
		resource.OnAssigned -= OnAssigned;
	}
	
	private void OnRemoved(ProgrammeResource resource)
	{
		ProgrammeResourceSelection.Remove(resource);
	}
	
	private void OnAssigned(ProgrammeResource resource, ResourceTaskAssignment assignment)
	{
		// Reacts only for the task currently shown and a resource still selected, so assignments
		// on other tasks leave the instance selection alone.
		if (ActiveTask.Value == assignment.Task && ProgrammeResourceSelection.Contains(resource))
		{
			ResourceInstanceSelection.Base.SetContents(assignment.Instances);
		}
	}

	private void OnSelect(ResourceInstance instance)
	{
		// Unsubscribing first keeps a re-selected instance from adding the same handlers twice,
		// which would double every callback.
		OnDeselect(instance);
		
		instance.Assignment.OnRemoved += OnRemoved;
		instance.Assignment.OnInstancesChanged += OnInstancesChanged;
	}
	
	private void OnDeselect(ResourceInstance instance)
	{
		instance.Assignment.OnRemoved -= OnRemoved;
		instance.Assignment.OnInstancesChanged -= OnInstancesChanged;
	}
	
	private void OnRemoved(ResourceTaskAssignment assignment)
	{
		// Moves the selection only when a selected instance came from this assignment.
		if (ResourceInstanceSelection.ContainsWhere(x => x.Assignment == assignment))
		{
			ProgrammeResourceSelection.Base.SetContents(assignment.Resource);	
		}
	}
	
	private void OnInstancesChanged(ResourceTaskAssignment assignment)
	{
		// Drops selected instances of this assignment that are no longer in its instance list;
		// instances of other assignments stay selected.
		ResourceInstanceSelection.RemoveWhere(x => x.Assignment == assignment && !assignment.Instances.Contains(x));	
	}
	
	private void OnSelect(ResourceData resourceData)
	{
		// Only prefab definitions get a removal handler; other resource data is ignored.
		if (resourceData is PrefabDefinition prefabDefinition)
		{
			prefabDefinition.OnRemoved += OnRemoved;
		}
	}
	
	private void OnDeselect(ResourceData resourceData)
	{
		if (resourceData is PrefabDefinition prefabDefinition)
		{
			prefabDefinition.OnRemoved -= OnRemoved;
		}
	}

	private void OnRemoved(PrefabDefinition prefabDefinition)
	{
		ResourceDataSelection.Remove(prefabDefinition);
	}
}
