/*
 * Builds one small serialized model for the other tests and parses bytes back into a model. Build
 * fills a single builder in a fixed order and serializes it. Layers and materials come first, then
 * entities and hierarchy, geometry definitions with their instances, property sets and bindings,
 * product information, a map conversion and metadata. Each Add returns a handle that later calls
 * use to refer back. The order of the Add calls fixes the indices the tests assert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Alignment;
using Brimeto.Technology.TrimBim.Builder;
using Brimeto.Technology.TrimBim.Builder.FlatBuffers;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Topology;

namespace App.Tests
{
    /// <summary>
    /// A small model made with the builder: a wall (brep, guid), a slab (triangle mesh, string id),
    /// a rebar entity (swept disk solid and graphics lines, dwg handle), a road (alignment curve)
    /// and a storey without geometry that holds the wall and the slab.
    /// </summary>
    internal static class TrimBimTestModel
    {
        /// <summary>
        /// A fixed GUID lets tests compare the wall identifier they read back.
        /// </summary>
        public static readonly Guid WallGuid = new Guid("0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9");

        /// <summary>
        /// Returns a new curve on each call. The vertical line spans 10 + 5π, the combined length
        /// of the horizontal line and the quarter arc, starting at height 100 with grade 0.02.
        /// </summary>
        public static AlignmentCurve Road() => new AlignmentCurve("Road",
            new HorizontalCurve(0, new List<IHorizontalSegment>
            {
                new HorizontalLineSegment("P0", "P1", new Vector2(0, 0), Angle.Zero, 10),
                new HorizontalCircularArcSegment("P1", "P2", new Vector2(10, 0), Angle.Zero, Math.PI * 5, 10, true),
            }),
            new VerticalCurve(new List<IVerticalSegment> { new VerticalLineSegment("V0", "V1", 0, 10 + Math.PI * 5, 100, 0.02) }));

        /// <summary>
        /// layerB lets the merger test make a second copy whose second layer has a different name.
        /// </summary>
        public static byte[] Build(string layerB = "B")
        {
            var builder = new TrimBimModelBuilder();
            var geometry = builder.GeometryBuilder;
            var layerA = geometry.LayerBuilder.Add("A");
            var layerOther = geometry.LayerBuilder.Add(layerB);
            // The materials are added in order, so red is index 0 and blue index 1. They differ in
            // colour, sidedness and the two trailing values.
            var red = geometry.SurfaceMaterialBuilder.Add(new SurfaceMaterial(Color.Red, uint.MaxValue, Sidedness.SingleSided, LineStyle.Solid, 0, 1));
            var blue = geometry.SurfaceMaterialBuilder.Add(new SurfaceMaterial(Color.Blue, uint.MaxValue, Sidedness.DoubleSided, LineStyle.Solid, 0.5f, 0.5f));

            // Only the wall gets a global placement, shifted 100 along X; the other entities use
            // the identity.
            var origin = new AffineTransform3(UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ, new Vector3(100, 0, 0));
            // The entity order here fixes ids 0 to 3.
            var wall = builder.EntityBuilder.Add(new EntityInformation(new GuidIdentifier(WallGuid), "IfcWall", origin));
            var slab = builder.EntityBuilder.Add(new EntityInformation(new StringIdentifier("slab-1"), "IfcSlab", AffineTransform3.Identity));
            var rebar = builder.EntityBuilder.Add(new EntityInformation(new DwgHandleIdentifier(0x2F), "IfcReinforcingBar", AffineTransform3.Identity));
            var storey = builder.EntityBuilder.Add(new EntityInformation(new NoIdentifier(), "IfcBuildingStorey", AffineTransform3.Identity));
            // Hierarchy nodes take entity handles, so they are added after all four entities.
            builder.EntityBuilder.AddHierarchyNode(storey, wall, 1);
            builder.EntityBuilder.AddHierarchyNode(storey, slab, 1);

            // A square face with a square hole.
            var brep = new FacetedBRep(new[]
                {
                    new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0), new Vector3(0, 4, 0),
                    new Vector3(1, 1, 0), new Vector3(2, 1, 0), new Vector3(2, 2, 0), new Vector3(1, 2, 0),
                },
                new[] { new[] { 0, 1, 2, 3 } },
                new Dictionary<int, int[][]> { { 0, new[] { new[] { 4, 7, 6, 5 } } } });
            // A single triangle in the XY plane with one +Z normal; each corner pairs its vertex
            // index with normal 0.
            var mesh = new TriangleMesh(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, new[] { UnitVector3.UnitZ },
                new[] { new TriangleMeshVertex(0, 0), new TriangleMeshVertex(1, 0), new TriangleMeshVertex(2, 0) }, new ushort[] { 0, 1, 2 });
            // A wire of a 5-long line, an arc and a polyline that starts at (6, 1, 0) and climbs
            // to (6, 4, 1), swept with radius 0.25.
            var bar = new SweptDiskSolid(new Wire(new Edge[]
            {
                new EdgeLineSegment3(new Segment3(new Vector3(0, 0, 0), new Vector3(5, 0, 0))),
                new EdgeArc3(new Arc3(new Circle(new Vector3(5, 1, 0), UnitVector3.UnitZ, 1, UnitVector3.UnitX), Angle.FromDegrees(-90), Angle.FromDegrees(90))),
                new EdgePolyLineSegment3(new[] { new Vector3(6, 1, 0), new Vector3(6, 3, 0), new Vector3(6, 4, 1) }),
            }), 0.25);
            // A vertical segment 3 long at the origin, and a half circle of radius 2 centred at
            // the origin.
            var lines = new GraphicsContainer(new List<Segment3> { new Segment3(new Vector3(0, 0, 0), new Vector3(0, 0, 3)) },
                new List<Arc3> { new Arc3(new Circle(Vector3.Zero, UnitVector3.UnitZ, 2, UnitVector3.UnitX), Angle.Zero, Angle.FromDegrees(180)) });

            var definitions = geometry.GeometryDefinitionBuilder;
            var instances = geometry.GeometryInstanceBuilder;
            // Each definition is added inline with its instance, so definition and instance
            // indices match, 0 to 4.
            instances.Add(wall, AffineTransform3.Identity, definitions.Add(brep), red, layerA);
            instances.Add(slab, AffineTransform3.Identity, definitions.Add(mesh), blue, layerOther);
            instances.Add(rebar, AffineTransform3.Identity, definitions.Add(new SweptDiskSolidContainer(new List<SweptDiskSolid> { bar })), red, layerA);
            // The rebar gets a second instance, lines on the second layer.
            instances.Add(rebar, AffineTransform3.Identity, definitions.Add(lines), blue, layerOther);
            // The road is attached to the slab.
            instances.Add(slab, AffineTransform3.Identity, definitions.Add(Road()), red, layerA);

            // Each property gets its own kind of Add call, and the set is bound only after Build.
            var set = builder.PropertiesBuilder.CreatePropertySetBuilder("Pset_Common");
            set.AddLengthMeasure("Length", 2500);
            set.AddAreaMeasure("Area", 1.5);
            set.AddVolumeMeasure("Volume", 0.75);
            set.AddMassMeasure("Mass", 1800);
            set.AddAngleMeasure("Slope", Angle.FromDegrees(30));
            set.AddStringValue("Material", "Concrete");
            set.AddIntValue("Count", 7);
            set.AddDoubleValue("Factor", 1.25);
            set.AddDateTimeValue("Cast", new DateTime(2024, 5, 6, 7, 8, 9));
            set.AddBooleanValue("LoadBearing", true);
            // Binding 0 covers the wall and the slab.
            builder.PropertiesBuilder.Bind(set.Build(), new[] { wall, slab });
            var slabSet = builder.PropertiesBuilder.CreatePropertySetBuilder("Pset_Slab");
            slabSet.AddLengthMeasure("Length", 300);
            // Binding 1 covers only the slab.
            builder.PropertiesBuilder.Bind(slabSet.Build(), new[] { slab });

            var products = builder.ProductInformationBuilder;
            // The owner and history handles are created first, because AddProduct takes them. The
            // product is named "Wall 1".
            var product = products.AddProduct(products.AddOwner(new Owner("ann", "Designer")),
                products.AddHistory(new History(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), "ADDED", "READWRITE")), "Wall 1", "Outer wall", "Wall");
            // Only the wall is bound to the product.
            products.AddBinding(wall, product);

            // The second value is the one the model test reads back as Northings.
            builder.MapConversionBuilder.Add(new MapConversion(500000, 6000000, 10, 1, 0, 1));
            builder.MetadataBuilder.Add("Source", "test");
            // Serializes everything the builder holds so far.
            return new ModelSerializer(builder).Serialize();
        }

        public static IModel Read(byte[] data)
        {
            // Bytes that fail to parse throw InvalidOperationException, so callers can use the
            // result directly.
            if (!Model.TryParse(data, out var model))
                throw new InvalidOperationException("not a model");
            return model;
        }
    }
}
