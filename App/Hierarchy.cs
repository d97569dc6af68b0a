using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="Hierarchy" />.
/// </summary>
public static class Hierarchy
{
    /// <summary>
    /// The Collect.
    /// </summary>
    /// <param name="node">The node<see cref="T"/>.</param>
    /// <param name="nodes">The nodes<see cref="HashSet{T}"/>.</param>
    public static void Collect<T>(T node, HashSet<T> nodes) where T : IHierarchyNode<T>
    {
        // Adds only the node itself; the children are added by CollectChildren.
        nodes.Add(node);
    }

    /// <summary>
    /// The CollectChildren.
    /// </summary>
    /// <param name="parent">The parent<see cref="IHierarchyParentNode{T}"/>.</param>
    /// <param name="nodes">The nodes<see cref="HashSet{T}"/>.</param>
    public static void CollectChildren<T>(IHierarchyParentNode<T> parent, HashSet<T> nodes) where T : IHierarchyNode<T>
    {
        // Collapsed parents contribute no descendants, so the collected set holds only visible
        // rows.
        if (parent.AreChildNodesExpanded)
        {
            for (int i = 0; i < parent.Children.Count; i++)
            {
                parent.Children[i].Collect(nodes);
            }
        }
    }

    /// <summary>
    /// The ApplyOperationToChildren.
    /// </summary>
    /// <param name="parent">The parent<see cref="IHierarchyParentNode{T}"/>.</param>
    /// <param name="operation">The operation<see cref="HierarchyNodeOperation"/>.</param>
    public static void ApplyOperationToChildren<T>(IHierarchyParentNode<T> parent, HierarchyNodeOperation operation) where T : IHierarchyNode<T>
    {
        // The previous state is read before it is overwritten, so a collapse still reaches
        // children that were visible until now.
        var arePreviouslyExpanded = parent.AreChildNodesExpanded;
        // A zero operation leaves the expanded state alone and only forwards itself to the
        // children.
        var shouldBeExpanded = (operation & HierarchyNodeOperation.Expand) > 0;

        if (operation > 0)
        {
            parent.AreChildNodesExpanded = shouldBeExpanded;

            // Without Recursively, the children get the zero operation, so only this level
            // changes. For example, Expand alone opens one level, and Expand | Recursively
            // opens the whole subtree.
            if ((operation & HierarchyNodeOperation.Recursively) == 0)
            {
                operation = default(HierarchyNodeOperation);
            }
        }

        // Children of a parent that was collapsed and stays collapsed are left untouched.
        if (arePreviouslyExpanded || shouldBeExpanded)
        {
            for (int i = 0; i < parent.Children.Count; i++)
            {
                parent.Children[i].ApplyOperation(operation);
            }
        }
    }
}
