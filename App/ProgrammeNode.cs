/*
 * Holds one row of the programme hierarchy: its display texts, its inclusion and editing flags,
 * and an indent depth taken from its parent. As a leaf, it adds only itself when collected and
 * ignores operations; ProgrammeParentNode overrides both to reach its children.
 */
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="ProgrammeNode" />.
/// </summary>
public class ProgrammeNode : IHierarchyNode<ProgrammeNode>
{
    public int IndentLevel { get; set; }
    public string Name { get; set; }
    public string DateText { get; set; }
    public string IdText { get; set; }
    /// <summary>
    /// The constructor does not set this, so a new node starts excluded.
    /// </summary>
    public bool IsIncluded { get; set; }
    public bool CanEditInclusion { get; set; }
    public bool CanEditTaskName { get; set; }
    public bool IsSelectable { get; set; }

    public ProgrammeNode(string name, string idText, string dateText, bool canEdit, bool canEditName, bool isSelectable, ProgrammeNode parent)
    {
        Name = name;
        DateText = dateText;
        IdText = idText;
        CanEditInclusion = canEdit;
        CanEditTaskName = canEditName;
        IsSelectable = isSelectable;

        IndentLevel = SetIndentLevel(parent);
    }

    public int SetIndentLevel(ProgrammeNode parent)
    {
        // Assigns the depth and also returns it, so a root gets 0, its child 1 and a grandchild 2;
        // the depths of existing children are not updated.
        return IndentLevel = parent == null ? 0 : parent.IndentLevel + 1;
    }

    public virtual void Collect(HashSet<ProgrammeNode> nodes)
    {
        nodes.Add(this);
    }

    public virtual void ApplyOperation(HierarchyNodeOperation operation)
    {
    }

    public override string ToString()
    {
        // Uses the runtime type, so a parent node named "Week 1" prints "Week 1
        // (ProgrammeParentNode)".
        return $"{Name} (" + this.GetType().Name + ")";
    }
}
