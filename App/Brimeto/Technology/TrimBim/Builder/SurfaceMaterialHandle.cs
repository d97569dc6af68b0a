namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Refers to a surface material added to a model builder; Id is its index in the written model.
    /// </summary>
    public sealed class SurfaceMaterialHandle
    {
        public SurfaceMaterialHandle(uint id)
        {
            Id = id;
        }

        public uint Id { get; }
    }
}
