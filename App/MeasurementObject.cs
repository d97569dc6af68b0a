/*
 * Adds UI labels, centre points and extra renderers to a measurement shape. The extra renderers
 * and labels are shown only while the shape is both enabled and selected. Selection changes and
 * base enable changes both go through RefreshUIItems, and Destroy also removes the label objects
 * after the base teardown.
 */
using VALVIDEX;
using UnityEngine;


public class MeasurementObject : ShapeObject<MeasurementObject, MeasurementData>, IMeasurementObject
{
	public override bool SupportsScatter => false;

	public IMeasurementUIItem[] UIItems { get; private set; }
	public Transform[] CenterPoints { get; private set; }


	public void Initialise(MeasurementData data, Renderer[] renderers, Collider[] colliders, Renderer[] extraRenderers, IMeasurementUIItem[] uiItems, Transform[] centerPositions)
	{
		Data = data;
		Initialise(renderers, colliders);
		ExtraRenderers = extraRenderers;
		UIItems = uiItems;
		CenterPoints = centerPositions;
	}


	private bool _selected;

	public void SetSelected(bool selected)
	{
		_selected = selected;
		// Uses the current Enabled state, so selecting a disabled measurement still keeps its
		// labels and extra renderers hidden.
		RefreshUIItems(Enabled);
	}

	protected override void SetObjectsEnabled(bool enabled)
	{
		base.SetObjectsEnabled(enabled);
		RefreshUIItems(enabled);
	}

	/// <summary>
	/// Both lists use the same rule, enabled &amp;&amp; _selected, and skip null or destroyed
	/// entries.
	/// </summary>
	private void RefreshUIItems(bool enabled)
	{
		if (ExtraRenderers != null)
		{
			foreach (var renderer in ExtraRenderers)
				if (renderer != null)
					renderer.gameObject.SetActive(enabled && _selected);
		}

		if (UIItems != null)
		{
			foreach (var uiItem in UIItems)
				if (!uiItem.IsNullOrDestroyed())
					uiItem.gameObject.SetActive(enabled && _selected);
		}
	}

	public override void Destroy()
	{
		base.Destroy();

		if (UIItems != null)
		{
			foreach (var uiItem in UIItems)
				if (!uiItem.IsNullOrDestroyed())
					Object.Destroy(uiItem.gameObject);
		}
	}

	Renderer[] IMeasurementObject.ExtraRenderers => ExtraRenderers;
}
