/*
 * Builds the sample model in memory and returns it serialized as bytes. Build sets up one builder
 * with two layers and three surface materials, then hands each B-rep from Box or WallWithWindow to
 * the local Add, which makes an entity, a geometry instance on the structure layer and a bound
 * property set. The grid lines come last, as a line-only graphics container on the grid layer in
 * red. The counter next is shared by Add and the grid entity, so ids follow the order of creation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Builder;
using Brimeto.Technology.TrimBim.Builder.FlatBuffers;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;

namespace Viewer
{
    /// <summary>
    /// The sample .trb, made with the project's own builder: a slab, four columns and a wall with a
    /// window (faceted B-reps, the wall's faces with holes), twelve small bolts (streamed near the
    /// camera), and grid lines; each element an entity with a GUID and a property set.
    /// </summary>
    public static class SampleModel
    {
        /// <summary>
        /// The index fills the last group, zero-padded to twelve digits: Id(3) gives
        /// 00000000-0000-0000-0000-000000000003. Only indexes from 0 to 999999999999 make a valid
        /// GUID string.
        /// </summary>
        public static Guid Id(int i) => new Guid($"00000000-0000-0000-0000-{i:D12}");

        public static byte[] Build()
        {
            var builder = new TrimBimModelBuilder();
            var geometry = builder.GeometryBuilder;
            var structure = geometry.LayerBuilder.Add("Structure");
            var grid = geometry.LayerBuilder.Add("Grid");
            var concrete = geometry.SurfaceMaterialBuilder.Add(new SurfaceMaterial(Color.LightGray, uint.MaxValue, Sidedness.SingleSided, LineStyle.Solid, 0, 1));
            var steel = geometry.SurfaceMaterialBuilder.Add(new SurfaceMaterial(Color.DarkSlateGray, uint.MaxValue, Sidedness.SingleSided, LineStyle.Solid, 0, 1));
            var red = geometry.SurfaceMaterialBuilder.Add(new SurfaceMaterial(Color.Red, uint.MaxValue, Sidedness.DoubleSided, LineStyle.Solid, 0, 1));
            // Ids start at 1: the slab takes 1, the columns 2 to 5, the wall 6, the bolts 7 to 18
            // and the grid 19.
            int next = 1;

            void Add(string type, string name, FacetedBRep brep, SurfaceMaterialHandle material)
            {
                // next++ takes one id for each call, in call order.
                var entity = builder.EntityBuilder.Add(new EntityInformation(new GuidIdentifier(Id(next++)), type, AffineTransform3.Identity));
                geometry.GeometryInstanceBuilder.Add(entity, AffineTransform3.Identity, geometry.GeometryDefinitionBuilder.Add(brep), material, structure);
                // Drops the first three characters of the type, so "IfcColumn" gives
                // "Pset_Column"; a type shorter than three characters would throw.
                var set = builder.PropertiesBuilder.CreatePropertySetBuilder("Pset_" + type.Substring(3));
                set.AddStringValue("Name", name);
                // In Box, vertex 6 is (x1, y1, z1) and vertex 0 is (x0, y0, z0), so this is z1 -
                // z0 times 1000: the slab's 0.3 gives 300. In the wall, (10, 8, 3) minus (2, 7.8,
                // 0) gives 3000.
                set.AddLengthMeasure("Height", (brep.Vertices[6].Z - brep.Vertices[0].Z) * 1000);
                // The set is bound to this one entity only.
                builder.PropertiesBuilder.Bind(set.Build(), new[] { entity });
            }

            // The slab's top lies at z = 0, where the columns and bolts start.
            Add("IfcSlab", "Slab", Box(0, 0, -0.3, 12, 8, 0), concrete);
            Add("IfcColumn", "Column 1", Box(0.5, 0.5, 0, 0.9, 0.9, 3), concrete);
            Add("IfcColumn", "Column 2", Box(11.1, 0.5, 0, 11.5, 0.9, 3), concrete);
            Add("IfcColumn", "Column 3", Box(0.5, 7.1, 0, 0.9, 7.5, 3), concrete);
            Add("IfcColumn", "Column 4", Box(11.1, 7.1, 0, 11.5, 7.5, 3), concrete);
            Add("IfcWall", "Wall with window", WallWithWindow(), concrete);
            for (int i = 0; i < 12; i++)
            {
                // Three bolts a row and four rows, 0.5 apart: i = 7 gives x = 6.0 and y = 4.0.
                double x = 5.5 + (i % 3) * 0.5, y = 3 + (i / 3) * 0.5;
                Add("IfcMechanicalFastener", "Bolt " + (i + 1), Box(x, y, 0, x + 0.1, y + 0.1, 0.1), steel);
            }

            // Made outside Add, so the grid has no property set and goes on the grid layer.
            var lines = builder.EntityBuilder.Add(new EntityInformation(new GuidIdentifier(Id(next++)), "IfcGrid", AffineTransform3.Identity));
            // The lines run at x 0.7 and 11.3 and at y 0.7 and 7.3, through the column centres,
            // such as (0.7, 0.7) for column 1.
            geometry.GeometryInstanceBuilder.Add(lines, AffineTransform3.Identity, geometry.GeometryDefinitionBuilder.Add(new GraphicsContainer(new List<Segment3>
            {
                new Segment3(new Vector3(-1, 0.7, 0), new Vector3(13, 0.7, 0)),
                new Segment3(new Vector3(-1, 7.3, 0), new Vector3(13, 7.3, 0)),
                new Segment3(new Vector3(0.7, -1, 0), new Vector3(0.7, 9, 0)),
                new Segment3(new Vector3(11.3, -1, 0), new Vector3(11.3, 9, 0)),
            }, new List<Arc3>())), red, grid);
            // Serializes only after every entity and instance has been added.
            return new ModelSerializer(builder).Serialize();
        }

        /// <summary>An axis-aligned box, its faces wound counter-clockwise seen from outside.</summary>
        static FacetedBRep Box(double x0, double y0, double z0, double x1, double y1, double z1) => new FacetedBRep(new[]
            {
                new Vector3(x0, y0, z0), new Vector3(x1, y0, z0), new Vector3(x1, y1, z0), new Vector3(x0, y1, z0),
                new Vector3(x0, y0, z1), new Vector3(x1, y0, z1), new Vector3(x1, y1, z1), new Vector3(x0, y1, z1),
            },
            new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } },
            new Dictionary<int, int[][]>());

        /// <summary>A wall 8 x 0.2 x 3 with a 2 x 1 window: its two big faces have the window as a hole.</summary>
        static FacetedBRep WallWithWindow() => new FacetedBRep(new[]
            {
                new Vector3(2, 7.8, 0), new Vector3(10, 7.8, 0), new Vector3(10, 7.8, 3), new Vector3(2, 7.8, 3),
                new Vector3(2, 8, 0), new Vector3(10, 8, 0), new Vector3(10, 8, 3), new Vector3(2, 8, 3),
                new Vector3(5, 7.8, 1), new Vector3(7, 7.8, 1), new Vector3(7, 7.8, 2), new Vector3(5, 7.8, 2),
                new Vector3(5, 8, 1), new Vector3(7, 8, 1), new Vector3(7, 8, 2), new Vector3(5, 8, 2),
            },
            new[]
            {
                new[] { 0, 1, 2, 3 }, new[] { 4, 7, 6, 5 }, new[] { 0, 4, 5, 1 }, new[] { 3, 2, 6, 7 }, new[] { 4, 0, 3, 7 }, new[] { 1, 5, 6, 2 },
                new[] { 8, 9, 13, 12 }, new[] { 11, 15, 14, 10 }, new[] { 8, 12, 15, 11 }, new[] { 13, 9, 10, 14 },
            },
            new Dictionary<int, int[][]> { { 0, new[] { new[] { 8, 11, 10, 9 } } }, { 1, new[] { new[] { 12, 13, 14, 15 } } } });
    }
}
