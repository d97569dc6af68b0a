namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity identified by a hash of where its geometry lies.
    /// </summary>
    public sealed class SpatialHashIdentifier : BaseIdentifier
    {
        public SpatialHashIdentifier(ulong[] hash)
        {
            Hash = hash;
        }

        public ulong[] Hash { get; }

        public override string ToString() => string.Join("-", System.Array.ConvertAll(Hash, h => h.ToString("X16")));
    }
}
