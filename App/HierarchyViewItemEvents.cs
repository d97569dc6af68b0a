/*
 * A plain relay that turns each row click call into an event of matching name, with the same node
 * passed through. Every event starts with an empty delegate, so raising it needs no null check
 * even before anyone subscribes.
 */
using System;

public class HierarchyViewItemEvents : IHierarchyViewItemEvents
{
	/// <summary>
	/// Subscribers can't remove the initial empty delegate from outside, so these events never
	/// become null. Raising one calls handlers in subscription order, and an exception in one
	/// handler stops the ones after it.
	/// </summary>
	public event Action<HierarchyParentNode> OnDeleteClicked = delegate { };
	public event Action<HierarchyParentNode> OnReloadClicked = delegate { };
	public event Action<HierarchyParentNode> OnExpansionClicked = delegate { };
	public event Action<HierarchyNode> OnVisbilityClicked = delegate { };
	public event Action<HierarchyNode> OnSelectionClicked = delegate { };
	public event Action<HierarchyParentNode> OnTerrainCuttingClicked = delegate { };
	public event Action<HierarchyParentNode> OnCustomHierarchyClicked = delegate { };
	public event Action<HierarchyParentNode> OnOpacityClicked = delegate { };

	public void DeleteClicked(HierarchyParentNode parent) => OnDeleteClicked(parent);
	public void ReloadClicked(HierarchyParentNode parent) => OnReloadClicked(parent);
	public void CustomHierarchyClicked(HierarchyParentNode parent) => OnCustomHierarchyClicked(parent);
	public void ExpansionClicked(HierarchyParentNode parent) => OnExpansionClicked(parent);
	public void SelectionClicked(HierarchyNode node) => OnSelectionClicked(node);
	public void TerrainCuttingClicked(HierarchyParentNode parent) => OnTerrainCuttingClicked(parent);
	public void VisbilityClicked(HierarchyNode node) => OnVisbilityClicked(node);

	public void OpacityClicked(HierarchyParentNode parent) => OnOpacityClicked(parent);
}
