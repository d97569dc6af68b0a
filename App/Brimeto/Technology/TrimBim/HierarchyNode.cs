namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A parent-child link between two entities (e.g. a storey containing a wall); Type tells the kind of link.
    /// </summary>
    public class HierarchyNode
    {
        public HierarchyNode(uint parentId, uint childId, uint type)
        {
            ParentId = parentId;
            ChildId = childId;
            Type = type;
        }

        public uint ParentId { get; }

        public uint ChildId { get; }

        public uint Type { get; }
    }
}
