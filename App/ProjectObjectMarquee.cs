/*
 * Handles the release of a marquee drag. It tests every project object and every shape with the
 * sub-selection marquee's visible-geometry hit test. It then applies all hits to the selection in
 * one call, using the given selection type. A pooled set collects the hits and goes back to the
 * pool after the selection is applied.
 */
using UnityEngine;
using VALVIDEX;

/// <summary>
/// Marquee mode for whole project objects and shapes. An object is picked if any visible part
/// touches the rectangle.
/// </summary>
public sealed class ProjectObjectMarquee : MarqueeSelector.Mode
{
	public readonly IProjectObjectManager ProjectObjectManager;
	public readonly IShapeObjectController ShapeObjectController;
	public readonly ISelection Selection;
	public readonly IFrustumQueryController FrustumQueryController;
	public readonly ISubSelectionMarquee SubSelectionMarquee;
	public readonly IAssetReferences AssetReferences;

	private SelectionType _selectionType;

	public ProjectObjectMarquee(
		IProjectObjectManager projectObjectManager,
		IShapeObjectController shapeObjectController,
		ISelection selection,
		IFrustumQueryController frustumQueryController,
		ISubSelectionMarquee subSelectionMarquee,
		IAssetReferences assetReferences)
	{
		ProjectObjectManager = projectObjectManager;
		ShapeObjectController = shapeObjectController;
		Selection = selection;
		FrustumQueryController = frustumQueryController;
		SubSelectionMarquee = subSelectionMarquee;
		AssetReferences = assetReferences;
	}

	public override void OnRelease(SelectionType selectionType, Rect screenRect)
	{
		_selectionType = selectionType;

		// A set, so an item reached twice is added once. ApplySelection must read it before it is
		// released below.
		var selectables = ObjectPool.AcquireSet<ISelectable>();

		foreach (var projectObject in ProjectObjectManager.ProjectObjects)
		{
			// Each hit test recomputes the rectangle corners and camera matrices itself, so the
			// rectangle is projected again for every object tested.
			if (SubSelectionMarquee.IsAnyVisibleSubObjectWithinRect(projectObject, screenRect))
			{
				selectables.Add(projectObject);
			}
		}

		foreach (IShapeObject shape in ShapeObjectController.AllShapes())
		{
			if (SubSelectionMarquee.IsAnyVisibleSubObjectWithinRect(shape, screenRect))
			{
				// The shape's data object goes into the selection, not the shape itself.
				selectables.Add(shape.Data);
			}
		}

		Selection.ApplySelection(_selectionType, selectables);
		ObjectPool.Release(selectables);
	}
}
