/*
 * Declares eight click events and eight click methods whose names and argument types match in
 * pairs, for deletes, reloads, expansion, visibility, selection, terrain cutting, custom hierarchy
 * and opacity. Visibility and selection accept any HierarchyNode; the other six take a
 * HierarchyParentNode.
 */
using System;

public interface IHierarchyViewItemEvents
{
    event Action<HierarchyParentNode> OnDeleteClicked;
    event Action<HierarchyParentNode> OnReloadClicked;
    event Action<HierarchyParentNode> OnExpansionClicked;
    event Action<HierarchyNode> OnVisbilityClicked;
    event Action<HierarchyNode> OnSelectionClicked;
    event Action<HierarchyParentNode> OnTerrainCuttingClicked;
    event Action<HierarchyParentNode> OnCustomHierarchyClicked;
    event Action<HierarchyParentNode> OnOpacityClicked;

    void DeleteClicked(HierarchyParentNode parent);
    void ReloadClicked(HierarchyParentNode parent);
    void ExpansionClicked(HierarchyParentNode parent);
    void SelectionClicked(HierarchyNode node);
    void VisbilityClicked(HierarchyNode node);
    void TerrainCuttingClicked(HierarchyParentNode parent);
    void CustomHierarchyClicked(HierarchyParentNode parent);
    void OpacityClicked(HierarchyParentNode parent);
}
