namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a product owner added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class OwnerHandle
    {
        public OwnerHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
