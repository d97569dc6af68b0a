/*
 * Declares the programme hierarchy view: it shows a tree of nodes from a root node and reports
 * expansion, visibility, selection and renaming by the user.
 */
using System;
using Deets;
using VALVIDEX.Controller;

public interface IProgrammeView
{
    event Action<ProgrammeParentNode> OnNodeExpansion;
    event Action<ProgrammeNode> OnNodeVisibility;
    event Action<ProgrammeNode> OnNodeSelect;
    event Action<ProgrammeNode, string> OnNodeRename;

    void Clear();
    /// <summary>
    /// row defaults to -1 when the caller does not give one.
    /// </summary>
    void DelayedRefresh(int row = -1);
    void SetRootNode(ProgrammeParentNode node);
    void OperateOnNode(ProgrammeParentNode rootNode, ProgrammeNode node, HierarchyNodeOperation operation);
}
