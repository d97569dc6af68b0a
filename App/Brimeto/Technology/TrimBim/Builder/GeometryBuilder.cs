/*
 * Wraps one model builder's geometry storage in four builders that all append to it, and copies
 * definitions from a source model into that same storage. For each requested id, CopyGeometry
 * reads the source definition's type and index and fetches the shape from the source list for that
 * type. It then rebuilds the shape through the private Scale overloads and adds it with
 * GeometryDefinitionBuilder, which also computes a fresh bounding box from the scaled points. The
 * returned map links each source definition id to the handle of its copy.
 */
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Topology;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// The geometry side of a model builder: layers, materials, definitions and instances, all
    /// written to the builder's GeometryStorage; and copying of definitions from another model.
    /// </summary>
    public class GeometryBuilder
    {
        public GeometryBuilder(IModelBuilder modelBuilder)
        {
            // All four builders receive this one storage object, so the handles they return are
            // positions in the same model's lists.
            var storage = modelBuilder.GeometryStorage;
            LayerBuilder = new LayerBuilder(storage);
            SurfaceMaterialBuilder = new SurfaceMaterialBuilder(storage);
            GeometryDefinitionBuilder = new GeometryDefinitionBuilder(storage);
            GeometryInstanceBuilder = new GeometryInstanceBuilder(storage);
        }

        public LayerBuilder LayerBuilder { get; }

        public SurfaceMaterialBuilder SurfaceMaterialBuilder { get; }

        public GeometryDefinitionBuilder GeometryDefinitionBuilder { get; }

        public GeometryInstanceBuilder GeometryInstanceBuilder { get; }

        /// <summary>
        /// Copies the given definitions of a model (each once), with their coordinates multiplied
        /// by scale; returns the new handle of each source definition id. Alignment curves are
        /// copied as they are.
        /// </summary>
        public Dictionary<uint, GeometryDefinitionHandle> CopyGeometry(IModel model, IEnumerable<uint> definitionIds, double scale)
        {
            // Keyed by source definition id; it is the result and also the record of ids already
            // copied.
            var handles = new Dictionary<uint, GeometryDefinitionHandle>();
            var geometry = model.Geometry;
            foreach (var definitionId in definitionIds)
            {
                // Without this skip, the later handles.Add would throw on the repeated key; the
                // first handle for an id is kept.
                if (handles.ContainsKey(definitionId))
                    continue;
                // The id selects an entry in the source Definitions list, and that entry's Index
                // selects the shape in the per-type list chosen by Type; an out-of-range id
                // throws.
                var definition = geometry.Definitions[(int)definitionId];
                var index = (int)definition.Index;
                GeometryDefinitionHandle handle;
                switch (definition.Type)
                {
                    case GeometryType.FacetedBRep:
                        handle = GeometryDefinitionBuilder.Add(Scale(geometry.FacetedBReps[index], scale));
                        break;
                    case GeometryType.FacetedBRepWithNormals:
                        var withNormals = geometry.FacetedBRepsWithNormal[index];
                        // Only the vertex positions are multiplied; the normals are passed on as
                        // they are.
                        handle = GeometryDefinitionBuilder.Add(new FacetedBRepWithNormals(Scale(withNormals.FacetedBRep, scale), withNormals.Normals));
                        break;
                    case GeometryType.FacetedBRepWithTexture:
                        var withTexture = geometry.FacetedBRepsWithTexture[index];
                        // Texture coordinates are not positions in space and are kept as they are.
                        handle = GeometryDefinitionBuilder.Add(new FacetedBRepWithTexture(Scale(withTexture.FacetedBRep, scale), withTexture.TextureCoordinates));
                        break;
                    case GeometryType.TriangleMesh:
                        var mesh = geometry.TriangleMeshes[index];
                        // Only Positions is scaled, and it keeps its order, so the normals,
                        // vertices and indices still match it.
                        handle = GeometryDefinitionBuilder.Add(new TriangleMesh(Scale(mesh.Positions, scale), mesh.Normals, mesh.Vertices, mesh.Indices));
                        break;
                    case GeometryType.TexturedTriangleMesh:
                        var texturedMesh = geometry.TexturedTriangleMeshes[index];
                        handle = GeometryDefinitionBuilder.Add(new TexturedTriangleMesh(Scale(texturedMesh.Positions, scale), texturedMesh.Normals, texturedMesh.UVs, texturedMesh.Vertices, texturedMesh.Indices));
                        break;
                    case GeometryType.SweptDiskSolid:
                        // Every edge of each directrix is scaled and the disk radius is multiplied
                        // too, so radius 0.5 with scale 1000 becomes 500.
                        var solids = geometry.SweptDiskSolidContainers[index].SweptDiskSolids
                            .Select(s => new SweptDiskSolid(new Wire(s.Wire.Edges.Select(e => Scale(e, scale))), s.Radius * scale)).ToList();
                        handle = GeometryDefinitionBuilder.Add(new SweptDiskSolidContainer(solids));
                        break;
                    case GeometryType.GraphicsContainer:
                        var container = geometry.GraphicsContainers[index];
                        // Both segment end points and arc circles are scaled.
                        handle = GeometryDefinitionBuilder.Add(new GraphicsContainer(
                            container.Segments.Select(s => Scale(s, scale)).ToList(),
                            container.Arcs.Select(a => Scale(a, scale)).ToList()));
                        break;
                    case GeometryType.AlignmentCurve:
                        handle = GeometryDefinitionBuilder.Add(geometry.AlignmentCurves[index]);
                        break;
                    default:
                        // Definitions of any other type get no handle and no key, so a caller that
                        // looks up such an id with the indexer gets an exception.
                        continue;
                }

                handles.Add(definitionId, handle);
            }

            return handles;
        }

        /// <summary>
        /// Builds a new array. With scale 1000, the point (1, 2, 3) becomes (1000, 2000, 3000).
        /// </summary>
        private static Vector3[] Scale(IEnumerable<Vector3> points, double scale) => points.Select(p => p * scale).ToArray();

        /// <summary>
        /// The wires refer to vertices by position, and the scaled array keeps that order, so the
        /// topology stays valid.
        /// </summary>
        private static FacetedBRep Scale(FacetedBRep brep, double scale) => new FacetedBRep(Scale(brep.Vertices, scale), brep.OuterWires, brep.InnerWires);

        private static Segment3 Scale(Segment3 segment, double scale) => new Segment3(segment.NegativeEnd * scale, segment.PositiveEnd * scale);

        /// <summary>
        /// Keeps the start and sweep angles by keeping the circle's reference direction.
        /// </summary>
        private static Arc3 Scale(Arc3 arc, double scale) =>
            new Arc3(new Circle(arc.Circle.Center * scale, arc.Circle.Normal, arc.Circle.Radius * scale, arc.Circle.GetRadiusDirection(Angle.Zero)), arc.StartAngle, arc.DeltaAngle);

        /// <summary>
        /// Edge kinds other than the three handled are returned as the same object, unscaled.
        /// </summary>
        private static Edge Scale(Edge edge, double scale)
        {
            switch (edge)
            {
                case EdgeLineSegment3 line:
                    return new EdgeLineSegment3(Scale(line.Segment, scale));
                case EdgePolyLineSegment3 polyLine:
                    return new EdgePolyLineSegment3(Scale(polyLine.Vertices, scale));
                case EdgeArc3 arc:
                    return new EdgeArc3(Scale(arc.Arc, scale));
                default:
                    return edge;
            }
        }
    }
}
