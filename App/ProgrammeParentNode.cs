/*
 * Adds a list of children and an expanded flag to a programme node. Collect adds the node itself
 * and then, through Hierarchy.CollectChildren, its children only while expanded, so collapsed
 * branches drop out of the collected set. ApplyOperation hands the operation to
 * Hierarchy.ApplyOperationToChildren, which sets the flag and passes the operation on down.
 */
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="ProgrammeParentNode" />.
/// </summary>
public class ProgrammeParentNode : ProgrammeNode, IHierarchyParentNode<ProgrammeNode>
{
    /// <summary>
    /// Gets
    /// </summary>
    public List<ProgrammeNode> Children { get; } = new List<ProgrammeNode>();

    /// <summary>
    /// Gets or sets a value indicating whether AreChildNodesExpanded.
    /// </summary>
    public bool AreChildNodesExpanded { get; set; }

    /// <summary>
    /// True when any direct child's IsIncluded differs from this node's, or any child parent is
    /// mixed further down. For example, an included parent with one excluded child returns true,
    /// and this holds even while the children are collapsed.
    /// </summary>
    public bool IsPartiallyIncludedExcluded
    {
        get
        {
            var areIncluded = IsIncluded;

            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i].IsIncluded != areIncluded)
                    return true;
            }

            for (var i = 0; i < Children.Count; i++)
            {
                // recursive
                var node = Children[i] as ProgrammeParentNode;
                if (node != null && node.IsPartiallyIncludedExcluded)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Defines the <see cref="ProgrammeParentNode" />.
    /// </summary>
    public ProgrammeParentNode(string name, string idText, string dateText, bool canEdit, bool canEditName, bool isSelectable, ProgrammeNode parent)
        : base(name, idText, dateText, canEdit, canEditName, isSelectable, parent)
    {
    }

    /// <summary>
    /// The parent is always added, while its children are added only when AreChildNodesExpanded is
    /// set.
    /// </summary>
    public override void Collect(HashSet<ProgrammeNode> nodes)
    {
        base.Collect(nodes);

        Hierarchy.CollectChildren(this, nodes);
    }

    public override void ApplyOperation(HierarchyNodeOperation operation)
    {
        // The base method does nothing, so all the work happens in the Hierarchy call.
        base.ApplyOperation(operation);

        Hierarchy.ApplyOperationToChildren(this, operation);
    }
}
