using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA.Resources;
using Zenject;

/// <summary>
/// There are numerous pathways to select a model:
/// - Select a model instance
/// - Select a keyframe
/// - Select a model data
/// - Select a resource
/// - Select a task
/// 
/// - We want to display the model in 2 cases:
/// 1) When it gets its instance selected
///		- vice versa we want to clear the selection when the instance gets deselected.
/// 2) When we select a keyframe of the resource + the model is currently displayed
///		- Because then we also want to move the model with the gizmo
/// </summary>
public class ResourceInstanceSelectionController : IDisposable
{
	public readonly IProgrammeResourceSelection ProgrammeResourceSelection;
	public readonly IResourceInstanceSelection ResourceInstanceSelection;
	public readonly IResourceKeyframeSelection ResourceKeyframeSelection;
	public readonly IResourceDataSelection ResourceDataSelection;
	public readonly IDistributableObjects DistributableObjects;
	public readonly ITransformGizmoController TransformGizmo;

	public ResourceInstanceSelectionController(IProgrammeResourceSelection programmeResourceSelection, IResourceInstanceSelection resourceInstanceSelection, IResourceKeyframeSelection resourceKeyframeSelection, IResourceDataSelection resourceDataSelection, IDistributableObjects resourceObjects, ITransformGizmoController transformGizmo)
	{
		this.ProgrammeResourceSelection = programmeResourceSelection;
		this.ResourceInstanceSelection = resourceInstanceSelection;
		this.ResourceKeyframeSelection = resourceKeyframeSelection;
		this.ResourceDataSelection = resourceDataSelection;
		this.DistributableObjects = resourceObjects;
		this.TransformGizmo = transformGizmo;
		
		ResourceInstanceSelection.Base.OnItemAdded += OnSelect;
		ResourceInstanceSelection.AddEvents(OnSelect, OnDeselect);
		ResourceKeyframeSelection.AddEvents(OnSelect, OnDeselect);
		DistributableObjects.AllObjects.OnItemAdded += OnDistributableInitialized;
	}

	public void Dispose()
	{
		ResourceInstanceSelection.Base.OnItemAdded -= OnSelect;
		ResourceInstanceSelection.RemoveEvents(OnSelect, OnDeselect);
		ResourceKeyframeSelection.RemoveEvents(OnSelect, OnDeselect);
		DistributableObjects.AllObjects.OnItemAdded -= OnDistributableInitialized;
	}
	
	/// <summary> Any instance selection must enter here </summary>
	private void OnSelect(ISelectable selected)
	{
		if (selected is ResourceTaskAssignment assignment)
		{
			if (!assignment.Instances.IsNullOrEmpty())
			{
				ResourceInstanceSelection.Base.SetContents(assignment.Instances);
			}
			else
			{
				ProgrammeResourceSelection.Base.SetContents(assignment.Resource);
			}
		}
		else
		{
			if (selected is not ResourceData)
			{
				ResourceDataSelection.Clear();
			}

			if (selected is not ProgrammeResource)
			{
				ProgrammeResourceSelection.Clear();
			}

			if (selected is not ResourceInstance)
			{
				ResourceInstanceSelection.Clear();
			}
		}
	}
	
	/// <summary>
	/// Any specific resource instance selection should always go via this function.
	/// </summary>
	private void OnSelect(ResourceInstance resource)
	{
		// Keeps only items whose proxy is this instance's assignment, so all selected instances
		// share one assignment.
		ResourceInstanceSelection.Base.RemoveWhere(item => !item.TryGetProxy(out ResourceTaskAssignment assignment) || assignment != resource.Assignment);
		resource.OnRemoved += OnRemoved;
		
		ShowGizmo(resource);
	}
	
	private void ShowGizmo(ResourceInstance resource)
	{
		// Objects not yet distributed get no gizmo here; OnDistributableInitialized reselects them
		// once they exist.
		if (ObjectDistribution.TryGetDistributableObject(resource, out IDistributableObject distributableObject))
		{
			distributableObject.OnRemoved += OnDistributedRemoved;	

			// The delayed call rechecks the object and the selection, since either can change
			// before it runs.
			DelayCall.AddUnique(() =>
			{
				if (distributableObject.IsNullOrDestroyed())
				{
					return;
				}
				// The gizmo appears only while the instance is selected or a keyframe of its
				// assignment is.
				if (!ResourceInstanceSelection.Contains(resource) && ResourceKeyframeSelection.Assignment != resource.Assignment)
				{
					return;
				}
				TransformGizmo.AddTarget(distributableObject.transform, Features.Resources);
			});
		}
	}

	/// <summary>
	/// This function will be called under various circumstance:
	/// - When the resource instance gets removed
	/// </summary>
	private void OnRemoved(ResourceInstance resource)
	{
		ResourceInstanceSelection.Remove(resource);
	}
	
	
	private void OnDeselect(ResourceInstance resource)
	{
		resource.OnRemoved -= OnRemoved;
		
		HideGizmo(resource);
	}
	
	private void HideGizmo(ResourceInstance resource)
	{
		if (ObjectDistribution.TryGetDistributableObject(resource, out IDistributableObject distributableObject))
		{
			distributableObject.OnRemoved -= OnDistributedRemoved;	

			if (!distributableObject.IsNullOrDestroyed())
			{
				TransformGizmo.RemoveTarget(distributableObject.transform);
			}
		}
	}
	
	/// <summary>
	/// A keyframe selection shows the gizmo on every instance of its assignment.
	/// </summary>
	private void OnSelect(SelectableResourceKeyFrame keyframe)
	{
		foreach (ResourceInstance instance in keyframe.Assignment.Instances)
		{
			ShowGizmo(instance);
		}
	}
	
	private void OnDeselect(SelectableResourceKeyFrame keyframe)
	{
		foreach (ResourceInstance instance in keyframe.Assignment.Instances)
		{
			HideGizmo(instance);
		}
	}
	
	/// <summary>
	/// The transform is dropped from the gizmo when the object goes, so it never targets a
	/// destroyed object.
	/// </summary>
	private void OnDistributedRemoved(IDistributableObject distributedObject)
	{
		if (!distributedObject.IsNullOrDestroyed())
		{
			TransformGizmo.RemoveTarget(distributedObject.transform);
		}
	}
	
	/// <summary>
	/// We want to display the mode in 2 cases:
	/// 1) when it gets its instance selected
	/// 2) when we select a keyframe of the resource + the model is currently displayed
	/// </summary>
	private void OnDistributableInitialized(IDistributableObject initialized)
	{
		// Removing and re-adding a selected instance whose object just appeared reruns OnSelect,
		// attaching the gizmo that could not be shown before.
		if (ResourceInstanceSelection.Count > 0)
		{
			if (ResourceInstanceSelection.Remove(initialized.Resource))
			{
				ResourceInstanceSelection.Add(initialized.Resource);
			}
		}
	}
}
