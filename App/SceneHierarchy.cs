/*
 * Shared holder for the root hierarchy items and the callbacks for node operations, search changes
 * and toggling all parent nodes. The callbacks start as empty delegates so they can be invoked
 * without a null check.
 */
using System;

public class SceneHierarchy : ISceneHierarchy
{
	public EventfulList<HierarchyParentNode> Items { get; } = new EventfulList<HierarchyParentNode>();
	public Action<HierarchyParentNode, HierarchyNodeOperation> OperateOnItem { get; set; } = delegate { };
	public Action<string> OnSearchChanged { get; set; } = delegate { };
    public Action<bool> OnAllParentNodesToggled { get; set; } = delegate { };
}
