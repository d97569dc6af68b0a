/*
 * Merges two copies of the test model, the second with its second layer named C, under different
 * filters and include flags. It then parses the merged bytes and checks what survived. The first
 * Add drops layer B and entity 2 and recolours instance 0. The second Add keeps only entity 2,
 * moved 1000 along X. In every expected list, what the first model contributes comes before what
 * the second contributes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Tools;
using Tekla.Common.Geometry;
using Xunit;

namespace App.Tests
{
    public class TrimBimMergerTests
    {
        [Fact]
        public void MergedModelHoldsWhatTheFiltersAndIncludeFlagsLetThrough()
        {
            var first = TrimBimTestModel.Read(TrimBimTestModel.Build());
            var second = TrimBimTestModel.Read(TrimBimTestModel.Build("C"));
            var merger = new TrimBimMerger();

            // Layer B off, the rebar (entity 2) hidden, instance 0 recoloured; properties and hierarchy kept.
            merger.Add(first, AffineTransform3.Identity, new[] { "B" }, new uint[] { 2 }, new Dictionary<uint, Color> { { 0, Color.Lime } },
                TrimBimMergerInclude.Properties | TrimBimMergerInclude.HierarchyNodes);
            // Only the rebar of the second model, moved, with its map conversions.
            var moved = new AffineTransform3(UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ, new Vector3(1000, 0, 0));
            // Only MapConversions is included here, so the second model adds no properties,
            // hierarchy or metadata.
            merger.Add(second, moved, new uint[] { 2 }, TrimBimMergerInclude.MapConversions);

            var merged = TrimBimTestModel.Read(merger.Result());
            var geometry = merged.Geometry;
            // The storey survives without geometry, and the rebar comes last from the second
            // model.
            Assert.Equal(new[] { "IfcWall", "IfcSlab", "IfcBuildingStorey", "IfcReinforcingBar" }, merged.Entities.EntityInformations.Select(e => e.ClassName));
            // From the first model, the wall's brep and the road on the slab survive; the slab's
            // mesh went with layer B. The rebar's swept disk solid and lines come from the second
            // model, on layers A and C.
            Assert.Equal(new[] { GeometryType.FacetedBRep, GeometryType.AlignmentCurve, GeometryType.SweptDiskSolid, GeometryType.GraphicsContainer },
                geometry.Instances.Select(i => geometry.Definitions[(int)i.DefinitionId].Type));
            // Layer B is off, so only A and the second model's C remain.
            Assert.Equal(new[] { "A", "C" }, geometry.Layers);
            // Instance 0 is the wall's brep, which now has the lime override in place of red.
            Assert.Equal(Color.Lime.ToArgb(), geometry.SurfaceMaterials.Materials[(int)geometry.Instances[0].SurfaceMaterialId].Color.ToArgb());
            // The rebar's identity placement picks up the move.
            Assert.Equal(new Vector3(1000, 0, 0), merged.Entities.EntityInformations[3].GlobalPlacement.Origin);

            Assert.Equal(new[] { "Pset_Common", "Pset_Slab" }, merged.Properties.PropertySets.PropertySetNames);
            // Binding 0 still covers the wall and the slab, because the entity ids kept from the
            // first model are unchanged.
            Assert.Equal(new uint[] { 0, 1 }, merged.Properties.PropertySets.PropertySetBindings[0].EntityIds);
            Assert.Equal("Wall 1", merged.Properties.ProductInformation.Names[0]);
            Assert.Equal(new uint[] { 0, 1 }, merged.Entities.HierarchyNodes.Select(n => n.ChildId));
            Assert.Single(merged.MapConversions);
            // Neither Add included metadata.
            Assert.Empty(merged.MetadataEntries);

            // The large radius returns the wall, the slab and the rebar, the three entities with
            // geometry; the storey is not among them.
            Assert.Equal(new uint[] { 0, 1, 2 }, TrimBimMerger.FindClosestEntities(first, Vector3.Zero, 1_000_000).OrderBy(e => e));
            Assert.Empty(TrimBimMerger.FindClosestEntities(first, Vector3.Zero, 10));
        }
    }
}
