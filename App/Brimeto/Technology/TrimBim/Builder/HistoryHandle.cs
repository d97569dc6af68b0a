namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a product history added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class HistoryHandle
    {
        public HistoryHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
