/*
 * Updates a model's rendering after each delayed sub-selection change. Combined models get
 * sub-object rendering turned on for the selected instances. The selected instances are then
 * dithered, or dithering is removed when none are selected. Dispose detaches the handler.
 */
using System;

public class SubSelectionSceneView : IDisposable
{
	public readonly ISubSelection SubSelection;
	public readonly IAssetReferencesPC AssetReferences;

	public SubSelectionSceneView(ISubSelection subSelection, IAssetReferencesPC assetReferences)
	{
		SubSelection = subSelection;
		AssetReferences = assetReferences;
		SubSelection.OnSubSelectionChanged.OnDelayedEvent += DelayedOnSubSelectionChanged;
	}

	public void Dispose()
	{
		SubSelection.OnSubSelectionChanged.OnDelayedEvent -= DelayedOnSubSelectionChanged;
	}

	private void DelayedOnSubSelectionChanged(ObjectSubSelection subSelection)
	{
		var instanceIds = subSelection.RecursivelySelectedInstanceIDReadOnlyList;

		// if needed enable sub object rendering
		if (subSelection.Target.Data.IsCombinedModel())
		{
			subSelection.Target.SubObjectRenderFlags.SetFlag(instanceIds, SubObjectRenderFlags.Visible, true);
		}

		// update dither visualisation
		var modelLinker = subSelection.Target.ModelLinker;
		if (!Dither)
		{
			return;
		}

		// An empty sub-selection removes the dithering instead of dithering an empty list.
		if (instanceIds.Count == 0)
		{
			modelLinker.UnDither(3000);
		}
		else
		{
			modelLinker.SetInstancesDithered(3000, instanceIds, true);
		}
	}

	private static readonly bool Dither = true;
}
