using System.Collections.Generic;

public static class HierarchyNodeExtensions
{
    /// <summary>
    /// Collects the rows to show into items and applies the expand or collapse operation on the way
    /// down.
    /// </summary>
    public static void CollectWithOperation(this HierarchyParentNode parent, HashSet<HierarchyNode> items, HierarchyNodeOperation operation)
    {
		// Add parent first, always
		items.Add(parent);

		// Read before the operation changes it, so a collapse still walks the children that were
		// visible.
		var wasExpanded = parent.areChildNodesExpanded;
		var expand = (operation & HierarchyNodeOperation.Expand) > 0;

		if (operation > 0)
		{
			// Handle operation on root node
			parent.areChildNodesExpanded = expand;

			// Without the Recursively flag the operation stops here, and children keep their own
			// expanded state.
			if ((operation & HierarchyNodeOperation.Recursively) == 0)
			{
				operation = HierarchyNodeOperation.None;
			}
		}

		if (wasExpanded || expand)
		{
			// Handle child nodes
			for (int i = 0; i < parent.Children.Count; i++)
			{
				if (parent.Children[i] is HierarchyParentNode childParent)
				{
					childParent.CollectWithOperation(items, operation);
				}
				// If the child was a parent, we've already handled expanding its child nodes
				else
				{
					items.Add(parent.Children[i]);
				}
			}
		}
    }

    /// <summary>
    /// Expands every parent on the path to a selected node. Returns true if anything below is
    /// selected.
    /// </summary>
    public static bool ExpandSelectedChildren(this HierarchyParentNode parent)
    {
		// No short-circuit: every child is visited so deeper parents get expanded too.
		foreach (var child in parent.Children)
		{
			if (child is HierarchyParentNode childParent)
				parent.areChildNodesExpanded |= childParent.ExpandSelectedChildren();
			parent.areChildNodesExpanded |= child.IsSelected;
		}

		return parent.areChildNodesExpanded;
	}
}
