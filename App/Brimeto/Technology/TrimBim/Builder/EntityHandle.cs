namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a entity added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class EntityHandle
    {
        public EntityHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
