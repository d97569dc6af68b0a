/*
 * Computes a world-space bounding box for the current selection. It prefers the sub-selected
 * instances inside models. Only when they yield no bounds does it use renderer bounds, gathered
 * from the selected objects or, failing that, from the transform gizmo's targets. Pooled lists and
 * sets are acquired and released within each call.
 */
using System.Collections.Generic;
using VALVIDEX.Utility;
using RuntimeGizmos;
using UnityEngine;

public class SelectionBounds : ISelectionBounds
{
	public readonly ISelection Selection;
	public readonly IAnnotationSelection AnnotationSelection;
	public readonly ISubSelection SubSelection;
	public readonly ITransformGizmo TransformGizmo;

	public SelectionBounds(ISelection selection, IAnnotationSelection annotationSelection, ISubSelection subSelection, ITransformGizmo transformGizmo)
	{
		Selection = selection;
		AnnotationSelection = annotationSelection;
		SubSelection = subSelection;
		TransformGizmo = transformGizmo;
	}

	public bool TryGetBounds(out Bounds bounds)
	{
		if (TryGetSubSelectionBounds(out bounds))
		{
			return true;
		}

		return TryGetRendererBounds(out bounds);
	}

	/// <summary>
	/// Only sub-selections with selected ids contribute. Each model's instance bounds are converted
	/// with the target's transform before merging, so the result is in world space.
	/// </summary>
	private bool TryGetSubSelectionBounds(out Bounds bounds)
	{
		bounds = default;
		foreach (var subSelection in SubSelection)
		{
			if (subSelection.SelectedIds.Count > 0)
			{
				var instanceIds = subSelection.RecursivelySelectedInstanceIDReadOnlyList;
				if (subSelection.Target.ModelLinker.TryGetInstanceBounds(instanceIds, out var b))
				{
					b = subSelection.Target.transform.TransformBounds(b);
					if (bounds == default)
					{
						bounds = b; // HACK: default(Bounds) is not empty, it's a very small Bounds, so just emulate empty with default.
					}
					else
					{
						bounds.Encapsulate(b);
					}
				}
			}
		}
	
		return bounds != default;
	}

	private bool TryGetRendererBounds(out Bounds bounds)
	{
		// get renderers for visual bounds of selected object
		var renderers = ObjectPool.AcquireList<Renderer>();
		GatherRenderers(renderers);
		var hasBounds = renderers.TryGetBounds(out bounds);
		ObjectPool.Release(renderers);
		return hasBounds;
	}

	private void GatherRenderers(IList<Renderer> renderers)
	{
		// The set drops duplicate renderers that several selected objects share.
		var set = ObjectPool.AcquireSet<Renderer>();
		foreach (var selectable in Selection)
		{
			if (selectable is IHasMesh hasMesh)
			{
				set.UnionWith(hasMesh.Renderers);
			}
			else if (!Features.Resources.CanWrite
			         && selectable is ResourceInstance instance)
			{
				var distributable = ObjectDistribution.DistributableObject(instance);
				if (distributable != null)
				{
					set.UnionWith(distributable.Renderers);
				}
			}
		}

		// With no renderers from the selection itself, every renderer under each gizmo target is
		// collected instead.
		if (set.Count == 0)
		{
			var components = ObjectPool.AcquireList<Renderer>();
			foreach (var target in TransformGizmo.Targets)
			{
				components.Clear();
				target.GetComponentsInChildren(components);
				foreach (var renderer in components)
				{
					set.Add(renderer);
				}
			}

			ObjectPool.Release(components);
		}

		// Active, rendering renderers are preferred; if none pass, all collected renderers are
		// used so bounds can still be found.
		foreach (var renderer in set)
		{
			if (renderer.gameObject.activeInHierarchy && renderer.IsRendering())
			{
				renderers.Add(renderer);
			}
		}

		if (renderers.IsNullOrEmpty())
		{
			foreach (var renderer in set)
			{
				renderers.Add(renderer);
			}
		}

		// Released only after its contents have been copied into the caller's list.
		ObjectPool.Release(set);
	}
}
