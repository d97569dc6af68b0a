using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A shared piece of geometry: Index selects the entry in the model's list of that Type; the
    /// bounding box is in the definition's own coordinates.
    /// </summary>
    public class GeometryDefinition
    {
        public GeometryDefinition(GeometryType type, uint index, AxisAlignedBox3 boundingBox)
        {
            Type = type;
            Index = index;
            BoundingBox = boundingBox;
        }

        public GeometryType Type { get; }

        public uint Index { get; }

        public AxisAlignedBox3 BoundingBox { get; }
    }
}
