/*
 * Holds plain lists whose positions serve as ids. Instances refer to definitions, placements,
 * materials and layers by index, and each definition refers through its type and index to one of
 * the shape lists. Removing or reordering entries would shift these indices and break every
 * reference to them.
 */
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Brimeto.Technology.TrimBim.Alignment;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// The geometry lists of a model, filled by the geometry builders or by the reader.
    /// </summary>
    public class GeometryStorage
    {
        public List<GeometryInstance> Instances { get; } = new List<GeometryInstance>();

        /// <summary>
        /// The ids in returned definition handles are positions in this list.
        /// </summary>
        public List<GeometryDefinition> Definitions { get; } = new List<GeometryDefinition>();

        /// <summary>
        /// GeometryInstanceBuilder adds one entry for each instance.
        /// </summary>
        public List<AffineTransform3> LocalPlacements { get; } = new List<AffineTransform3>();

        public List<string> Layers { get; } = new List<string>();

        public SurfaceMaterialStorage SurfaceMaterialStorage { get; } = new SurfaceMaterialStorage();

        public List<FacetedBRep> FacetedBReps { get; } = new List<FacetedBRep>();

        public List<FacetedBRepWithNormals> FacetedBRepsWithNormals { get; } = new List<FacetedBRepWithNormals>();

        public List<FacetedBRepWithTexture> FacetedBRepsWithTexture { get; } = new List<FacetedBRepWithTexture>();

        public List<TriangleMesh> TriangleMeshes { get; } = new List<TriangleMesh>();

        public List<TexturedTriangleMesh> TexturedTriangleMeshes { get; } = new List<TexturedTriangleMesh>();

        public List<SweptDiskSolidContainer> SweptDiskSolidContainers { get; } = new List<SweptDiskSolidContainer>();

        public List<GraphicsContainer> GraphicsContainers { get; } = new List<GraphicsContainer>();

        public List<AlignmentCurve> AlignmentCurves { get; } = new List<AlignmentCurve>();
    }
}
