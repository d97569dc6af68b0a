/*
 * Declares a hierarchy model: an eventful list of parent nodes, plus settable callbacks for
 * search, toggling all nodes and per-item operations.
 */
using System;

public interface ISceneHierarchy
{
    Action<string> OnSearchChanged { get; set; }
    Action<bool> OnAllParentNodesToggled { get; set; }

    EventfulList<HierarchyParentNode> Items { get; }
    Action<HierarchyParentNode, HierarchyNodeOperation> OperateOnItem { get; set; }
}
