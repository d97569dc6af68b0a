namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A textured mesh vertex: a position (and the uv of the same index) joined with a normal.
    /// </summary>
    public struct TexturedTriangleMeshVertex
    {
        public TexturedTriangleMeshVertex(ushort positionUvIndex, ushort normalIndex)
        {
            PositionUvIndex = positionUvIndex;
            NormalIndex = normalIndex;
        }

        public ushort PositionUvIndex { get; }

        public ushort NormalIndex { get; }
    }
}
