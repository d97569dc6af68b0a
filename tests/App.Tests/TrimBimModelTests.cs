/*
 * Writes the shared test model to bytes, parses it back and checks what comes through. The checks
 * cover geometry, identifiers, placements, hierarchy, property sets, product data, map conversions
 * and metadata. Every index checked here follows the order of the Add calls in
 * TrimBimTestModel.Build, so reordering those calls moves these expected values.
 */
using System;
using System.Linq;
using Brimeto.Technology.TrimBim;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Topology;
using Xunit;

namespace App.Tests
{
    public class TrimBimModelTests
    {
        [Fact]
        public void WrittenModelReadsBackWithItsGeometryIdentifiersAndProperties()
        {
            var model = TrimBimTestModel.Read(TrimBimTestModel.Build());
            var geometry = model.Geometry;

            // Five instances: wall, slab, the rebar's two, and the road.
            Assert.Equal(5, geometry.Instances.Count);
            Assert.Equal(new[] { "A", "B" }, geometry.Layers);
            Assert.Equal(new[] { GeometryType.FacetedBRep, GeometryType.TriangleMesh, GeometryType.SweptDiskSolid, GeometryType.GraphicsContainer, GeometryType.AlignmentCurve },
                geometry.Definitions.Select(d => d.Type));
            // Material 1 is the second one added, the blue double-sided one.
            Assert.Equal(Sidedness.DoubleSided, geometry.SurfaceMaterials.Materials[1].Sidedness);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), geometry.SurfaceMaterials.Materials[1].Color.ToArgb());

            var brep = geometry.FacetedBReps[0];
            // Vertex 6 is a corner of the hole.
            Assert.Equal(new Vector3(2, 2, 0), brep.Vertices[6]);
            Assert.Equal(new[] { 0, 1, 2, 3 }, brep.OuterWires[0]);
            // The hole is keyed by face 0 and wound opposite to the outer wire.
            Assert.Equal(new[] { 4, 7, 6, 5 }, brep.InnerWires[0][0]);
            // The definition's box comes from the 4 × 4 outer square.
            Assert.Equal(new Vector3(4, 4, 0), geometry.Definitions[0].BoundingBox.Max);
            Assert.Equal(new ushort[] { 0, 1, 2 }, geometry.TriangleMeshes[0].Indices);

            var bar = geometry.SweptDiskSolidContainers[0].SweptDiskSolids[0];
            Assert.Equal(0.25, bar.Radius);
            Assert.IsType<EdgeLineSegment3>(bar.Wire.Edges[0]);
            var arc = Assert.IsType<EdgeArc3>(bar.Wire.Edges[1]).Arc;
            // The arc ends at (6, 1, 0), where the polyline that follows it begins.
            Assert.True(arc.EndPoint.DistanceTo(new Vector3(6, 1, 0)) < 1e-6);
            Assert.Equal(3, Assert.IsType<EdgePolyLineSegment3>(bar.Wire.Edges[2]).Vertices.Count);
            // The half circle of radius 2 from angle 0 to 180 degrees ends at (-2, 0, 0).
            Assert.True(geometry.GraphicsContainers[0].Arcs[0].EndPoint.DistanceTo(new Vector3(-2, 0, 0)) < 1e-6);
            Assert.True(geometry.AlignmentCurves[0].TryGetPointAt(10 + Math.PI * 5, out var end));
            // The single vertical line has grade 0.02 from 100, so z = 100 + 0.02 × (10 + 5π),
            // about 100.514.
            Assert.True(end.DistanceTo(new Vector3(20, 10, 100 + 0.02 * (10 + Math.PI * 5))) < 1e-6);

            var entities = model.Entities.EntityInformations;
            Assert.Equal(TrimBimTestModel.WallGuid, Assert.IsType<GuidIdentifier>(entities[0].Identifier).Guid);
            Assert.Equal("slab-1", Assert.IsType<StringIdentifier>(entities[1].Identifier).StringValue);
            Assert.Equal(0x2FUL, Assert.IsType<DwgHandleIdentifier>(entities[2].Identifier).Handle);
            Assert.IsType<NoIdentifier>(entities[3].Identifier);
            // The wall's placement is stored on the entity, not on its instance, which uses the
            // identity.
            Assert.Equal(new Vector3(100, 0, 0), entities[0].GlobalPlacement.Origin);
            Assert.Equal(new uint[] { 0, 1 }, model.Entities.HierarchyNodes.Select(n => n.ChildId));

            var sets = model.Properties.PropertySets;
            Assert.Equal(new[] { "Pset_Common", "Pset_Slab" }, sets.PropertySetNames);
            Assert.Equal(new uint[] { 0, 1 }, sets.PropertySetBindings[0].EntityIds);
            // The angle is stored in one unit and compared in degrees to nine places.
            Assert.Equal(30, sets.AngleMeasures[0].Degrees, 9);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), sets.DateTimeValues[0]);
            Assert.Equal("Wall 1", model.Properties.ProductInformation.Names[0]);
            Assert.Equal(6000000, model.MapConversions[0].Northings);
            Assert.Equal("test", model.MetadataEntries[0].Value);

            // Arbitrary bytes make TryParse return false rather than throw.
            Assert.False(Model.TryParse(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, out _));
        }
    }
}
