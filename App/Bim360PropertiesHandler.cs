public class Bim360PropertiesHandler : Bim360PropertiesHandlerCommon, IBimPropertiesHandler
{
    public Bim360PropertiesHandler(Bim360Properties bim360Properties) : base(bim360Properties) { }

    public void GenerateDefaultHierarchy(HierarchyParentNode rootItem)
    {
        Bim360HierarchyNode root = Bim360Properties.Hierarchy;
        // With no hierarchy, rootItem is left without a site node.
        if (root is not { })
        { return; }
        // The hierarchy has, as it's top element, a "site"
        // This site contains everything else in the file.
        var siteNodeItem = new HierarchyParentNode(rootItem)
        {
            entityId = root.objectid,
            name = root.name
        };
        // The site node always becomes a parent node, even when it has no children.
        rootItem.Children.Add(siteNodeItem);

        // Ignore the siteNodeItem
        CreateChildNodes(siteNodeItem, root);
    }

    /// <summary>
    /// Walks the tree depth first, so each child's subtree is filled in before the child is added
    /// to its parent, keeping the source order among siblings.
    /// </summary>
    private void CreateChildNodes(HierarchyParentNode parentNode, Bim360HierarchyNode hierarchy)
    {
        Bim360HierarchyNode[] childNodes = hierarchy.objects;

        // Leaf or null child array: nothing to add.
        if (childNodes == null || childNodes.Length == 0)
        { return; }

        for (int i = 0; i < childNodes.Length; i++)
        {
            Bim360HierarchyNode childNode = childNodes[i];

            // Nodes with at least one child become HierarchyParentNode; leaves become plain
            // HierarchyNode.
            HierarchyNode childItem = CreateChildNodeOrChildParentNode(parentNode, childNode);

            // Add the children of these child, if it's a HierarchyParentItem
            if (childItem is HierarchyParentNode childParentNode)
            {
                CreateChildNodes(childParentNode, childNode);
            }

            parentNode.Children.Add(childItem);
        }
    }

    private HierarchyNode CreateChildNodeOrChildParentNode(HierarchyParentNode parent, Bim360HierarchyNode hierarchy)
    {
        // Create the new child we need to add to the parent
        HierarchyNode childItem;

        Bim360HierarchyNode[] childNodes = hierarchy.objects;

        // If the child node does not have children
        // We have to create the Child with no children, as these children may be containers
        if (childNodes == null || childNodes.Length == 0)
        {
            childItem = new HierarchyNode(parent);
        }
        else
        {
            childItem = new HierarchyParentNode(parent);
        }

        childItem.entityId = hierarchy.objectid;
        childItem.name = hierarchy.name;

        return childItem;
    }

    bool IBimPropertiesHandler.HasValidBimProperties() => HasValidBimProperties();
}
