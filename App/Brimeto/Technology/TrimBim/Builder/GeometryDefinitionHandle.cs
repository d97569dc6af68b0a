namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a geometry definition added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class GeometryDefinitionHandle
    {
        public GeometryDefinitionHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
