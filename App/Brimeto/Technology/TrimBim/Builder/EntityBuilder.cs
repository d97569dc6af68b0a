/*
 * Collects entity records and parent–child links for later writing. Each Add returns a handle to
 * the new record, and AddHierarchyNode stores only the two handles' ids and the given type.
 */
using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds entities and the hierarchy links between them.
    /// </summary>
    public class EntityBuilder
    {
        public List<EntityInformation> EntityInformations { get; } = new List<EntityInformation>();

        public List<HierarchyNode> HierarchyNodes { get; } = new List<HierarchyNode>();

        public EntityHandle Add(EntityInformation entityInformation)
        {
            EntityInformations.Add(entityInformation);
            // Count - 1 after the add is the new record's index, so the first entity gets 0.
            return new EntityHandle((uint)(EntityInformations.Count - 1));
        }

        public void AddHierarchyNode(EntityHandle parent, EntityHandle child, uint type)
        {
            HierarchyNodes.Add(new HierarchyNode(parent.Id, child.Id, type));
        }
    }
}
