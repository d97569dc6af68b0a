using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Brimeto.Technology.TrimBim.Alignment;
using Brimeto.Technology.TrimBim.Builder;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The geometry of a model: instances place a definition for an entity with a local placement,
    /// a material and a layer; a definition's Type and Index select one entry of the typed lists.
    /// </summary>
    public class Geometry
    {
        private readonly GeometryStorage _storage;

        public Geometry(GeometryStorage storage)
        {
            _storage = storage;
            SurfaceMaterials = new SurfaceMaterials(storage.SurfaceMaterialStorage);
        }

        public IReadOnlyList<GeometryInstance> Instances => _storage.Instances;

        public IReadOnlyList<GeometryDefinition> Definitions => _storage.Definitions;

        public IReadOnlyList<AffineTransform3> LocalPlacements => _storage.LocalPlacements;

        public IReadOnlyList<string> Layers => _storage.Layers;

        public SurfaceMaterials SurfaceMaterials { get; }

        public IReadOnlyList<FacetedBRep> FacetedBReps => _storage.FacetedBReps;

        public IReadOnlyList<FacetedBRepWithNormals> FacetedBRepsWithNormal => _storage.FacetedBRepsWithNormals;

        public IReadOnlyList<FacetedBRepWithTexture> FacetedBRepsWithTexture => _storage.FacetedBRepsWithTexture;

        public IReadOnlyList<TriangleMesh> TriangleMeshes => _storage.TriangleMeshes;

        public IReadOnlyList<TexturedTriangleMesh> TexturedTriangleMeshes => _storage.TexturedTriangleMeshes;

        public IReadOnlyList<SweptDiskSolidContainer> SweptDiskSolidContainers => _storage.SweptDiskSolidContainers;

        public IReadOnlyList<GraphicsContainer> GraphicsContainers => _storage.GraphicsContainers;

        public IReadOnlyList<AlignmentCurve> AlignmentCurves => _storage.AlignmentCurves;
    }
}
