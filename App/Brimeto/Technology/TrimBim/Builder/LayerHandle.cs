namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a layer added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class LayerHandle
    {
        public LayerHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
