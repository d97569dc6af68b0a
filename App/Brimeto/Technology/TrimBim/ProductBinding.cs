namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// Binds an entity to a product.
    /// </summary>
    public struct ProductBinding
    {
        public ProductBinding(uint entityId, uint productInformationId)
        {
            EntityId = entityId;
            ProductInformationId = productInformationId;
        }

        public uint EntityId { get; }

        public uint ProductInformationId { get; }
    }
}
