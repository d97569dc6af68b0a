using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The entities of a model and the hierarchy between them; an entity id is its index.
    /// </summary>
    public class Entities
    {
        public Entities(IReadOnlyList<EntityInformation> entityInformations, IReadOnlyList<HierarchyNode> hierarchyNodes)
        {
            EntityInformations = entityInformations;
            HierarchyNodes = hierarchyNodes;
        }

        public IReadOnlyList<EntityInformation> EntityInformations { get; }

        public IReadOnlyList<HierarchyNode> HierarchyNodes { get; }
    }
}
