namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a product added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class ProductHandle
    {
        public ProductHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
