/*
 * Each public Add overload picks the storage list for its shape type and the points that bound the
 * shape, then passes both to the generic Add. The generic Add appends the shape and a
 * GeometryDefinition and returns a handle to that definition. The definition records the shape's
 * position in its per-type list, while the handle's id is its position in the shared Definitions
 * list, so the two numbers differ once several types are mixed. BoxOf computes each box at once
 * from the given points.
 */
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Topology;
using Brimeto.Technology.TrimBim.Alignment;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds geometry definitions: each shape goes to the list of its type and gets a definition
    /// with its type, its index in that list and its bounding box.
    /// </summary>
    public class GeometryDefinitionBuilder
    {
        /// <summary>
        /// The same storage that the sibling builders append to.
        /// </summary>
        private readonly GeometryStorage _storage;

        public GeometryDefinitionBuilder(GeometryStorage storage)
        {
            _storage = storage;
        }

        public GeometryDefinitionHandle Add(FacetedBRep facetedBRep) =>
            Add(GeometryType.FacetedBRep, _storage.FacetedBReps, facetedBRep, facetedBRep.Vertices);

        /// <summary>
        /// The box comes from the inner B-rep's vertices alone.
        /// </summary>
        public GeometryDefinitionHandle Add(FacetedBRepWithNormals facetedBRep) =>
            Add(GeometryType.FacetedBRepWithNormals, _storage.FacetedBRepsWithNormals, facetedBRep, facetedBRep.FacetedBRep.Vertices);

        public GeometryDefinitionHandle Add(FacetedBRepWithTexture facetedBRep) =>
            Add(GeometryType.FacetedBRepWithTexture, _storage.FacetedBRepsWithTexture, facetedBRep, facetedBRep.FacetedBRep.Vertices);

        public GeometryDefinitionHandle Add(TriangleMesh triangleMesh) =>
            Add(GeometryType.TriangleMesh, _storage.TriangleMeshes, triangleMesh, triangleMesh.Positions);

        public GeometryDefinitionHandle Add(TexturedTriangleMesh triangleMesh) =>
            Add(GeometryType.TexturedTriangleMesh, _storage.TexturedTriangleMeshes, triangleMesh, triangleMesh.Positions);

        /// <summary>
        /// The box of the directrix points (arcs as their whole circle), widened by each disk radius.
        /// </summary>
        public GeometryDefinitionHandle Add(SweptDiskSolidContainer container) =>
            Add(GeometryType.SweptDiskSolid, _storage.SweptDiskSolidContainers, container,
                container.SweptDiskSolids.SelectMany(s => s.Wire.Edges.SelectMany(EdgePoints).SelectMany(p => Widen(p, s.Radius))));

        /// <summary>
        /// Each arc adds the box of its whole circle, whatever its angles. For centre (0, 0, 0) and
        /// radius 2, that box runs from (-2, -2, -2) to (2, 2, 2).
        /// </summary>
        public GeometryDefinitionHandle Add(GraphicsContainer container) =>
            Add(GeometryType.GraphicsContainer, _storage.GraphicsContainers, container,
                container.Segments.SelectMany(s => new[] { s.NegativeEnd, s.PositiveEnd }).Concat(container.Arcs.SelectMany(a => Widen(a.Circle.Center, a.Circle.Radius))));

        /// <summary>
        /// Only the two corners are passed on, and BoxOf rebuilds the same box from them.
        /// </summary>
        public GeometryDefinitionHandle Add(AlignmentCurve alignmentCurve)
        {
            var box = alignmentCurve.CalculateBoundingBox();
            return Add(GeometryType.AlignmentCurve, _storage.AlignmentCurves, alignmentCurve, new[] { box.Min, box.Max });
        }

        /// <summary>
        /// The shape is appended first, so Count - 1 is its index. For example, adding two meshes
        /// and then a B-rep gives the B-rep type index 0 and definition id 2.
        /// </summary>
        private GeometryDefinitionHandle Add<T>(GeometryType type, List<T> shapes, T shape, IEnumerable<Vector3> points)
        {
            shapes.Add(shape);
            _storage.Definitions.Add(new GeometryDefinition(type, (uint)(shapes.Count - 1), BoxOf(points)));
            return new GeometryDefinitionHandle((uint)(_storage.Definitions.Count - 1));
        }

        /// <summary>
        /// Merges the points one by one. With no points at all, for instance an empty graphics
        /// container, the result is a zero-size box at the origin.
        /// </summary>
        private static AxisAlignedBox3 BoxOf(IEnumerable<Vector3> points)
        {
            AxisAlignedBox3? box = null;
            foreach (var point in points)
                box = box.HasValue ? box.Value.CreateMergedWith(point) : new AxisAlignedBox3(point, point);
            return box ?? new AxisAlignedBox3(Vector3.Zero, Vector3.Zero);
        }

        /// <summary>
        /// Edge kinds not handled here add no points to the box.
        /// </summary>
        private static IEnumerable<Vector3> EdgePoints(Edge edge)
        {
            switch (edge)
            {
                case EdgeLineSegment3 line:
                    return new[] { line.Segment.NegativeEnd, line.Segment.PositiveEnd };
                case EdgePolyLineSegment3 polyLine:
                    return polyLine.Vertices;
                case EdgeArc3 arc:
                    return Widen(arc.Arc.Circle.Center, arc.Arc.Circle.Radius);
                default:
                    return Enumerable.Empty<Vector3>();
            }
        }

        /// <summary>
        /// Returns opposite corners of a cube with half-side radius around the point, which
        /// encloses a sphere of that radius.
        /// </summary>
        private static IEnumerable<Vector3> Widen(Vector3 point, double radius)
        {
            var offset = new Vector3(radius, radius, radius);
            return new[] { point - offset, point + offset };
        }
    }
}
