namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An enumeration of all TrimBim geometry types
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// BRep without textures, normals
        /// </summary>
        FacetedBRep = 1,

        /// <summary>
        /// BRep with textures
        /// </summary>
        FacetedBRepWithTexture = 2,

        /// <summary>
        /// BRep with normals
        /// </summary>
        FacetedBRepWithNormals = 3,

        /// <summary>
        /// Graphics container
        /// </summary>
        GraphicsContainer = 4,

        /// <summary>
        /// Triangle mesh with normals
        /// </summary>
        TriangleMesh = 5,

        /// <summary>
        /// Triangle mesh with textures and normals
        /// </summary>
        TexturedTriangleMesh = 6,

        /// <summary>
        /// Swept disk
        /// </summary>
        SweptDiskSolid = 7,

        /// <summary>
        /// Alignment curve
        /// </summary>
        AlignmentCurve = 8,

        /// <summary>
        /// GridLine container
        /// </summary>
        GridLineContainer = 9,

        /// <summary>
        /// Coordinate geometry point
        /// </summary>
        CoordinateGeometryPoint = 10,

        /// <summary>
        /// Billboard Text
        /// </summary>
        BillboardText = 11,

        /// <summary>
        /// Billboard
        /// </summary>
        Billboard = 12,

        /// <summary>
        /// Billboard with texture
        /// </summary>
        TexturedBillboard = 13,

        // The spellings the readers and the merger use.
        FacetedBrep = FacetedBRep, FACETEDBREP = FacetedBRep,
        FacetedBrepWithTexture = FacetedBRepWithTexture, FACETEDBREPWITHTEXTURE = FacetedBRepWithTexture,
        FACETEDBREPWITHNORMALS = FacetedBRepWithNormals,
        GC = GraphicsContainer,
        TRIANGLEMESH = TriangleMesh,
        TriangleMeshWithTexture = TexturedTriangleMesh, TEXTUREDTRIANGLEMESH = TexturedTriangleMesh, SolidSurface = TexturedTriangleMesh,
        SweptDiskSolidContainer = SweptDiskSolid, SWEPTDISKSOLIDS = SweptDiskSolid,
        SD = AlignmentCurve
    }
}
