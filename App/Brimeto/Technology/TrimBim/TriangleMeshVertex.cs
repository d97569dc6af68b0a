namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A mesh vertex: a position joined with a normal.
    /// </summary>
    public struct TriangleMeshVertex
    {
        public TriangleMeshVertex(ushort positionIndex, ushort normalIndex)
        {
            PositionIndex = positionIndex;
            NormalIndex = normalIndex;
        }

        public ushort PositionIndex { get; }

        public ushort NormalIndex { get; }
    }
}
