/*
 * Marquee mode for resource instances. It activates whenever a resource is selected and
 * deactivates once the selection count drops to zero. On release it collects the instances from
 * the first selected resource's assignment whose distributable object has a visible part inside
 * the screen rectangle. It then applies that list to the base selection with the given selection
 * type and returns the list to the pool.
 */
using System;
using UnityEngine;
using VALVIDEX;

public sealed class ResourceMarquee : MarqueeSelector.Mode, IDisposable
{
	public readonly IResourceInstanceSelection Selection;
	public readonly IDistributableObjects DistributableObjects;
	public readonly ISubSelectionMarquee SubSelectionMarquee;

	public ResourceMarquee(
	IResourceInstanceSelection selection,
	IDistributableObjects distributableObjects,
	ISubSelectionMarquee subSelectionMarquee)
	{
		Selection = selection;
		DistributableObjects = distributableObjects;
		SubSelectionMarquee = subSelectionMarquee;

		Selection.AddEvents(OnSelected, OnDeselected);
	}

	public void Dispose()
	{
		Selection.RemoveEvents(OnSelected, OnDeselected);
	}

	private void OnSelected(ResourceInstance resource)
	{
		Activate();
	}

	private void OnDeselected(ResourceInstance resource)
	{
		// Deselecting one of several resources keeps the mode active.
		if (Selection.Count == 0)
		{
			Deactivate();
		}
	}

	public override void OnRelease(SelectionType selectionType, Rect screenRect)
	{
		var selectables = ObjectPool.AcquireList<ISelectable>(0);

		foreach (var target in Selection)
		{
			var assignment = target.Assignment;
			foreach (var instance in assignment.Instances)
			{
				if (ObjectDistribution.TryGetDistributableObject(instance, out var distributableObject))
				{
					if (SubSelectionMarquee.IsAnyVisibleSubObjectWithinRect(distributableObject, screenRect))
					{
						selectables.Add(instance);
					}
				}
			}
			// Only the first resource in the selection is examined.
			break;
		}

		Selection.Base.ApplySelection(selectionType, selectables);
		ObjectPool.Release(selectables);
	}
}
