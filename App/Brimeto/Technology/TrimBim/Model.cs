/*
 * Decodes a FlatBuffers .trb buffer into in-memory model objects. TryParse checks the size and
 * file identifier, takes the root table and passes each part to ReadGeometry, ReadEntities,
 * ReadPropertySets or ReadProductInformation. Each reader returns empty collections when its table
 * is absent. The generic List helper reads every vector by position and converts each element, so
 * indexes stored in the file keep pointing at the same entries. Many records name a kind plus an
 * index into that kind's vector: definitions, directrix edges and alignment segments. The three
 * caught exception types produce a false result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Topology;
using Brimeto.Technology.TrimBim.Builder;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A model read from a .trb byte array (the FlatBuffers schema Fbs/TrimBim.fbs). Everything is
    /// decoded once, when parsed.
    /// </summary>
    public class Model : IModel
    {
        private Model(Geometry geometry, Entities entities, ModelProperties properties, IReadOnlyList<MapConversion> mapConversions, IReadOnlyList<KeyValuePair<string, string>> metadataEntries)
        {
            Geometry = geometry;
            Entities = entities;
            Properties = properties;
            MapConversions = mapConversions;
            MetadataEntries = metadataEntries;
        }

        public Geometry Geometry { get; }

        public Entities Entities { get; }

        public ModelProperties Properties { get; }

        public IReadOnlyList<MapConversion> MapConversions { get; }

        public IReadOnlyList<KeyValuePair<string, string>> MetadataEntries { get; }

        /// <summary>
        /// Reads a model; false when the bytes are not a .trb model (wrong file identifier or a
        /// buffer that ends inside the data).
        /// </summary>
        public static bool TryParse(byte[] data, out IModel model)
        {
            model = null;
            // A FlatBuffers file starts with a 4-byte root offset followed by the 4-byte file
            // identifier, so shorter input cannot be checked.
            if (data == null || data.Length < 8)
                return false;
            var buffer = new ByteBuffer(data);
            if (!Fbs.Model.ModelBufferHasIdentifier(buffer))
                return false;
            // FlatBuffers accessors read offsets only when called, so a damaged buffer fails
            // partway through decoding. The whole conversion therefore sits inside the try.
            try
            {
                var root = Fbs.Model.GetRootAsModel(buffer);
                // An absent table turns into a default struct whose ByteBuffer is null through ??
                // default. Each Read method checks that and returns empty data.
                model = new Model(
                    ReadGeometry(root.Geometry ?? default),
                    ReadEntities(root.Entities ?? default),
                    new ModelProperties(ReadPropertySets(root.Properties?.PropertySets ?? default), ReadProductInformation(root.Properties?.ProductInformation ?? default)),
                    List(root.MapConversionsLength, i => root.MapConversions(i).Value, m => new MapConversion(m.Eastings, m.Northings, m.OrthogonalHeight, m.XAxisAbscissa, m.XAxisOrdinate, m.Scale)),
                    List(root.MetadataEntriesLength, i => root.MetadataEntries(i).Value, e => new KeyValuePair<string, string>(e.Key, e.Value)));
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                model = null;
                return false;
            }
        }

        /// <summary>
        /// Capacity is set to count up front. Callers reading vectors of tables use .Value on get's
        /// result, so a missing element throws InvalidOperationException, which TryParse catches.
        /// </summary>
        private static List<TOut> List<TIn, TOut>(int count, Func<int, TIn> get, Func<TIn, TOut> convert)
        {
            var list = new List<TOut>(count);
            for (var i = 0; i < count; i++)
                list.Add(convert(get(i)));
            return list;
        }

        private static Geometry ReadGeometry(Fbs.Geometry g)
        {
            var storage = new GeometryStorage();
            // An empty storage still yields a usable Geometry with empty lists.
            if (g.ByteBuffer == null)
                return new Geometry(storage);
            // Every list is filled in buffer order, so the ids stored in instances and the Index
            // stored in definitions resolve to the same entries as in the file.
            storage.Instances.AddRange(List(g.InstancesLength, i => g.Instances(i).Value,
                i => new GeometryInstance(i.EntityId, i.DefinitionId, i.LocalPlacementId, i.SurfaceMaterialId, i.LayerId)));
            // The bounding box is rebuilt from the stored Min and Max corners.
            storage.Definitions.AddRange(List(g.DefinitionsLength, i => g.Definitions(i).Value,
                d => new GeometryDefinition((GeometryType)d.Type, d.Index, new AxisAlignedBox3(ToVector(d.Min), ToVector(d.Max)))));
            storage.LocalPlacements.AddRange(List(g.LocalPlacementsLength, i => g.LocalPlacements(i).Value, ToPlacement));
            // The vector accessor is passed directly as the getter, and the strings are kept
            // unchanged.
            storage.Layers.AddRange(List(g.LayersLength, g.Layers, l => l));
            // The stored uint colour is reinterpreted as a signed ARGB value for Color.FromArgb,
            // so the top byte becomes alpha.
            storage.SurfaceMaterialStorage.Materials.AddRange(List(g.SurfaceMaterialsLength, i => g.SurfaceMaterials(i).Value,
                m => new SurfaceMaterial(Color.FromArgb((int)m.Color), m.TextureId, (Sidedness)m.Sidedness, (LineStyle)m.LineStyle, m.Metallic, m.Roughness)));
            // A texture without data becomes an empty array instead of being skipped, so texture
            // ids in materials keep their positions.
            storage.SurfaceMaterialStorage.Textures.AddRange(List(g.TexturesLength, i => g.Textures(i).Value, t => t.GetDataArray() ?? new byte[0]));
            // Vertices are converted before the wires, and the wires refer to them by index inside
            // ToBRep.
            storage.FacetedBReps.AddRange(List(g.FacetedBRepsLength, i => g.FacetedBReps(i).Value,
                b => ToBRep(List(b.VerticesLength, v => b.Vertices(v).Value, ToVector), b.OuterWiresLength, b.OuterWires, b.InnerWiresLength, b.InnerWires)));
            // The vertex vector is read twice: once for positions and once for normals. Normal i
            // therefore belongs to vertex i.
            storage.FacetedBRepsWithNormals.AddRange(List(g.FacetedBRepsWithNormalsLength, i => g.FacetedBRepsWithNormals(i).Value,
                b => new FacetedBRepWithNormals(
                    ToBRep(List(b.VerticesLength, v => b.Vertices(v).Value, p => new Vector3(p.X, p.Y, p.Z)), b.OuterWiresLength, b.OuterWires, b.InnerWiresLength, b.InnerWires),
                    List(b.VerticesLength, v => b.Vertices(v).Value, p => new UnitVector3(p.Nx, p.Ny, p.Nz)).ToArray())));
            // The same double read pairs texture coordinate i with vertex i.
            storage.FacetedBRepsWithTexture.AddRange(List(g.FacetedBRepsWithTextureLength, i => g.FacetedBRepsWithTexture(i).Value,
                b => new FacetedBRepWithTexture(
                    ToBRep(List(b.VerticesLength, v => b.Vertices(v).Value, p => new Vector3(p.X, p.Y, p.Z)), b.OuterWiresLength, b.OuterWires, b.InnerWiresLength, b.InnerWires),
                    List(b.VerticesLength, v => b.Vertices(v).Value, p => new Vector2(p.U, p.V)).ToArray())));
            // Mesh vertices pair a position index with a normal index. A missing index vector
            // becomes an empty array.
            storage.TriangleMeshes.AddRange(List(g.TriangleMeshesLength, i => g.TriangleMeshes(i).Value,
                m => new TriangleMesh(
                    List(m.PositionsLength, p => m.Positions(p).Value, ToVector).ToArray(),
                    List(m.NormalsLength, n => m.Normals(n).Value, ToUnitVector).ToArray(),
                    List(m.VerticesLength, v => m.Vertices(v).Value, v => new TriangleMeshVertex(v.PositionIndex, v.NormalIndex)).ToArray(),
                    m.GetIndicesArray() ?? new ushort[0])));
            // Here the vertex's first index points into the uv list, alongside its normal index.
            storage.TexturedTriangleMeshes.AddRange(List(g.TexturedTriangleMeshesLength, i => g.TexturedTriangleMeshes(i).Value,
                m => new TexturedTriangleMesh(
                    List(m.PositionsLength, p => m.Positions(p).Value, ToVector).ToArray(),
                    List(m.NormalsLength, n => m.Normals(n).Value, ToUnitVector).ToArray(),
                    List(m.UvsLength, u => m.Uvs(u).Value, uv => new Vector2(uv.X, uv.Y)).ToArray(),
                    List(m.VerticesLength, v => m.Vertices(v).Value, v => new TexturedTriangleMeshVertex(v.PositionUvIndex, v.NormalIndex)).ToArray(),
                    m.GetIndicesArray() ?? new ushort[0])));
            // Directrix k is paired with Radius(k) through the index supplied by Select.
            storage.SweptDiskSolidContainers.AddRange(List(g.SweptDiskSolidContainersLength, i => g.SweptDiskSolidContainers(i).Value,
                c => new SweptDiskSolidContainer(List(c.DirectricesLength, d => c.Directrices(d).Value, d => d)
                    .Select((d, k) => new SweptDiskSolid(ToWire(d), c.Radius(k))).ToList())));
            storage.GraphicsContainers.AddRange(List(g.GraphicsContainersLength, i => g.GraphicsContainers(i).Value,
                c => new GraphicsContainer(
                    List(c.SegmentsLength, s => c.Segments(s).Value, ToSegment),
                    List(c.ArcsLength, a => c.Arcs(a).Value, ToArc))));
            // An alignment missing its horizontal or vertical curve gets a default struct, which
            // the converters treat as having no segments.
            storage.AlignmentCurves.AddRange(List(g.AlignmentCurvesLength, i => g.AlignmentCurves(i).Value,
                a => new Alignment.AlignmentCurve(a.Name, ToHorizontalCurve(a.HorizontalCurve ?? default), ToVerticalCurve(a.VerticalCurve ?? default))));
            return new Geometry(storage);
        }

        private static Vector3 ToVector(Fbs.Vec3f v) => new Vector3(v.X, v.Y, v.Z);

        private static Vector3 ToVector(Fbs.Vec3d v) => new Vector3(v.X, v.Y, v.Z);

        private static Vector2 ToVector(Fbs.Vec2d v) => new Vector2(v.X, v.Y);

        private static UnitVector3 ToUnitVector(Fbs.Vec3f v) => new UnitVector3(v.X, v.Y, v.Z);

        /// <summary>
        /// Builds the placement from three stored axis vectors, the origin and a scale factor.
        /// </summary>
        private static AffineTransform3 ToPlacement(Fbs.Placement p) =>
            new AffineTransform3(new UnitVector3(p.AxisX.X, p.AxisX.Y, p.AxisX.Z), new UnitVector3(p.AxisY.X, p.AxisY.Y, p.AxisY.Z),
                new UnitVector3(p.AxisZ.X, p.AxisZ.Y, p.AxisZ.Z), ToVector(p.Origin), p.Scale);

        private static Segment3 ToSegment(Fbs.Line3f l) => new Segment3(ToVector(l.Start), ToVector(l.End));

        /// <summary>
        /// The stored start direction becomes the circle's reference direction, so the arc starts at angle zero.
        /// </summary>
        private static Arc3 ToArc(Fbs.Arc3f a) =>
            new Arc3(new Circle(ToVector(a.Center), ToUnitVector(a.Normal), a.Radius, ToVector(a.Start)), Angle.Zero, Angle.FromRadians(a.Angle));

        /// <summary>
        /// Outer wire i bounds face i. Inner wires are grouped by PatchIndex into a dictionary from
        /// face index to hole wires. For example, inner wires with PatchIndex 2, 2 and 5 give {2:
        /// [w0, w1], 5: [w2]}, and faces without holes get no key. The ushort vertex indexes are
        /// widened to int, and a missing index vector becomes an empty wire.
        /// </summary>
        private static FacetedBRep ToBRep(List<Vector3> vertices, int outerCount, Func<int, Fbs.OuterWire?> outer, int innerCount, Func<int, Fbs.InnerWire?> inner)
        {
            var outerWires = List(outerCount, i => outer(i).Value, w => Array.ConvertAll(w.GetVertexIndicesArray() ?? new ushort[0], v => (int)v)).ToArray();
            var innerWires = List(innerCount, i => inner(i).Value, w => w)
                .GroupBy(w => (int)w.PatchIndex)
                .ToDictionary(p => p.Key, p => p.Select(w => Array.ConvertAll(w.GetVertexIndicesArray() ?? new ushort[0], v => (int)v)).ToArray());
            return new FacetedBRep(vertices, outerWires, innerWires);
        }

        /// <summary>
        /// Edge k of the directrix is entry Indexes(k) of the vector of its type.
        /// </summary>
        private static Wire ToWire(Fbs.Directrix d)
        {
            // Types and Indexes are parallel vectors: entry k gives the kind of edge k and its
            // position in that kind's vector.
            var edges = new List<Edge>(d.TypesLength);
            for (var k = 0; k < d.TypesLength; k++)
            {
                var index = (int)d.Indexes(k);
                // A type outside the three handled cases adds no edge, so the wire can end up with
                // fewer edges than TypesLength.
                switch (d.Types(k))
                {
                    case Fbs.SegmentType.LineSegment:
                        edges.Add(new EdgeLineSegment3(ToSegment(d.LineSegments(index).Value)));
                        break;
                    case Fbs.SegmentType.PolyLine:
                        var polyLine = d.PolyLineSegments(index).Value;
                        edges.Add(new EdgePolyLineSegment3(List(polyLine.VerticesLength, v => polyLine.Vertices(v).Value, ToVector)));
                        break;
                    case Fbs.SegmentType.Arc:
                        edges.Add(new EdgeArc3(ToArc(d.Arcs(index).Value)));
                        break;
                }
            }

            return new Wire(edges);
        }

        /// <summary>
        /// segmentTypes gives the order; the n-th segment of a kind is entry n of that kind's vector.
        /// </summary>
        private static Alignment.HorizontalCurve ToHorizontalCurve(Fbs.HorizontalCurve c)
        {
            var segments = new List<Alignment.IHorizontalSegment>();
            // Each kind keeps its own counter because its segments are stored in a separate vector
            // in order. For example, types [Line, Arc, Line] read LineSegments(0),
            // CircularArcSegments(0) and then LineSegments(1).
            int lines = 0, arcs = 0, clothoids = 0, transitions = 0;
            // The loop runs zero times when the curve table is absent.
            for (var i = 0; i < (c.ByteBuffer == null ? 0 : c.SegmentTypesLength); i++)
            {
                switch (c.SegmentTypes(i))
                {
                    case Fbs.HorizontalSegmentType.LineSegment:
                        var line = c.LineSegments(lines++).Value;
                        // Horizontal segments carry a start point, start direction in radians and
                        // length, plus kind-specific radii and turn direction.
                        segments.Add(new Alignment.HorizontalLineSegment(line.StartTag, line.EndTag, ToVector(line.StartPoint.Value),
                            Angle.FromRadians(line.StartDirection), line.SegmentLength));
                        break;
                    case Fbs.HorizontalSegmentType.CircularArcSegment:
                        var arc = c.CircularArcSegments(arcs++).Value;
                        segments.Add(new Alignment.HorizontalCircularArcSegment(arc.StartTag, arc.EndTag, ToVector(arc.StartPoint.Value),
                            Angle.FromRadians(arc.StartDirection), arc.SegmentLength, arc.Radius, arc.IsCCW));
                        break;
                    case Fbs.HorizontalSegmentType.ClothoidArcSegment:
                        segments.Add(ToTransition(c.ClothoidalArcSegments(clothoids++).Value));
                        break;
                    case Fbs.HorizontalSegmentType.TransientCurveSegment:
                        segments.Add(ToTransition(c.TransitionArcSegments(transitions++).Value));
                        break;
                }
            }

            // A missing curve starts at along-distance 0.
            return new Alignment.HorizontalCurve(c.ByteBuffer == null ? 0 : c.StartAlongDistance, segments);
        }

        /// <summary>
        /// The transition type is mapped across enums by name. A name with no match makes
        /// Enum.Parse throw ArgumentException, which makes TryParse return false.
        /// </summary>
        private static Alignment.HorizontalTransitionArcSegment ToTransition(Fbs.HorizontalTransitionArcSegment t) =>
            new Alignment.HorizontalTransitionArcSegment(t.StartTag, t.EndTag, ToVector(t.StartPoint.Value), Angle.FromRadians(t.StartDirection),
                t.SegmentLength, t.StartRadius, t.EndRadius, t.IsStartRadiusCCW, t.IsEndRadiusCCW,
                (Alignment.HorizontalTransitionCurveType)Enum.Parse(typeof(Alignment.HorizontalTransitionCurveType), t.Type.ToString()));

        private static Alignment.VerticalCurve ToVerticalCurve(Fbs.VerticalCurve c)
        {
            var segments = new List<Alignment.IVerticalSegment>();
            // The counters work as in ToHorizontalCurve, one per vertical segment kind.
            int lines = 0, arcs = 0, parabolas = 0;
            for (var i = 0; i < (c.ByteBuffer == null ? 0 : c.SegmentTypesLength); i++)
            {
                switch (c.SegmentTypes(i))
                {
                    case Fbs.VerticalSegmentType.LineSegment:
                        var line = c.LineSegments(lines++).Value;
                        segments.Add(new Alignment.VerticalLineSegment(line.StartTag, line.EndTag, line.StartDistAlong, line.HorizontalLength, line.StartHeight, line.StartGradient));
                        break;
                    case Fbs.VerticalSegmentType.CircularArcSegment:
                        var arc = c.CircularArcSegments(arcs++).Value;
                        segments.Add(new Alignment.VerticalCircularArcSegment(arc.StartTag, arc.EndTag, arc.StartDistAlong, arc.HorizontalLength, arc.StartHeight, arc.StartGradient,
                            arc.Radius, arc.IsConvex));
                        break;
                    case Fbs.VerticalSegmentType.ParabolicArcSegment:
                        var parabola = c.ParabolicArcSegments(parabolas++).Value;
                        segments.Add(new Alignment.VerticalParabolicArcSegment(parabola.StartTag, parabola.EndTag, parabola.StartDistAlong, parabola.HorizontalLength,
                            parabola.StartHeight, parabola.StartGradient, parabola.ParabolaConstant, parabola.IsConvex));
                        break;
                }
            }

            return new Alignment.VerticalCurve(segments);
        }

        private static Entities ReadEntities(Fbs.Entities e)
        {
            // A missing entities table yields no entities and no hierarchy.
            if (e.ByteBuffer == null)
                return new Entities(new List<EntityInformation>(), new List<HierarchyNode>());
            // Entity ids are positions in the EntityInformations list, which is read in buffer
            // order.
            return new Entities(
                List(e.EntityInformationsLength, i => e.EntityInformations(i).Value,
                    x => new EntityInformation(ToIdentifier(x), x.ClassName, ToPlacement(x.GlobalPlacement.Value))),
                List(e.HierarchyNodesLength, i => e.HierarchyNodes(i).Value, n => new HierarchyNode(n.ParentId, n.ChildId, n.Type)));
        }

        /// <summary>
        /// Chooses the identifier class from IdentifierType. Unknown or unset types give a
        /// NoIdentifier.
        /// </summary>
        private static BaseIdentifier ToIdentifier(Fbs.EntityInformation e)
        {
            switch (e.IdentifierType)
            {
                case Fbs.IdentifierType.Guid:
                    // new Guid(byte[]) needs exactly 16 bytes. A missing or wrong-sized array
                    // throws an ArgumentException subtype, which TryParse catches.
                    return new GuidIdentifier(new Guid(e.GetGuidArray()));
                case Fbs.IdentifierType.DwgHandle:
                    // A DWG handle uses only the first entry of the Values vector.
                    return new DwgHandleIdentifier(e.Values(0));
                case Fbs.IdentifierType.SpatialHash:
                    return new SpatialHashIdentifier(e.GetValuesArray() ?? new ulong[0]);
                case Fbs.IdentifierType.String:
                    return new StringIdentifier(e.Text);
                default:
                    return new NoIdentifier();
            }
        }

        /// <summary>
        /// Values are appended in buffer order, so binding values that are indexes still point at
        /// the right entries in the typed lists.
        /// </summary>
        private static PropertySets ReadPropertySets(Fbs.PropertySets p)
        {
            var sets = new PropertySets();
            if (p.ByteBuffer == null)
                return sets;
            AddAll(sets.PropertySetNames, List(p.PropertySetNamesLength, p.PropertySetNames, s => s));
            AddAll(sets.PropertyNames, List(p.PropertyNamesLength, p.PropertyNames, s => s));
            AddAll(sets.PropertySetDefinitions, List(p.PropertySetDefinitionsLength, i => p.PropertySetDefinitions(i).Value,
                d => new PropertySetDefinition(d.NameId, List(d.PropertiesLength, i => d.Properties(i).Value,
                    s => new SinglePropertyDefinition(s.PropertyNameId, (PropertyType)s.Type)))));
            AddAll(sets.PropertySetBindings, List(p.PropertySetBindingsLength, i => p.PropertySetBindings(i).Value,
                b => new PropertySetBinding(b.PropertySetDefinitionId, b.GetEntityIdsArray() ?? new uint[0], b.GetValuesArray() ?? new uint[0])));
            // The Get...Array accessors return null for an absent vector, and AddAll treats that
            // as empty.
            AddAll(sets.LengthMeasures, p.GetLengthMeasuresArray());
            AddAll(sets.AreaMeasures, p.GetAreaMeasuresArray());
            AddAll(sets.VolumeMeasures, p.GetVolumeMeasuresArray());
            AddAll(sets.MassMeasures, p.GetMassMeasuresArray());
            // Angles are stored as radians.
            AddAll(sets.AngleMeasures, p.GetAngleMeasuresArray()?.Select(Angle.FromRadians));
            AddAll(sets.StringValues, List(p.StringValuesLength, p.StringValues, s => s));
            AddAll(sets.DoubleValues, p.GetDoubleValuesArray());
            // Dates are stored as tick counts. Because Select is lazy, a tick count outside
            // DateTime's range throws when AddAll enumerates, still inside TryParse's try, so the
            // parse returns false.
            AddAll(sets.DateTimeValues, p.GetDateTimeValuesArray()?.Select(t => new DateTime(t)));
            return sets;
        }

        private static ProductInformation ReadProductInformation(Fbs.ProductInformation p)
        {
            var information = new ProductInformation();
            if (p.ByteBuffer == null)
                return information;
            // History dates are tick counts too and are handled the same way as property dates.
            AddAll(information.History, List(p.HistoryLength, i => p.History(i).Value,
                h => new History(new DateTime(h.CreationDate), new DateTime(h.LastModifiedDate), h.ChangeAction, h.State)));
            AddAll(information.Owners, List(p.OwnersLength, i => p.Owners(i).Value, o => new Owner(o.User, o.Application)));
            // Each product holds indexes into the owner, history, name, description and
            // object-type lists read here.
            AddAll(information.Products, List(p.ProductsLength, i => p.Products(i).Value,
                x => new Product(x.OwnerId, x.HistoryId, x.NameId, x.DescriptionId, x.ObjectTypeId)));
            AddAll(information.Names, List(p.NamesLength, p.Names, s => s));
            AddAll(information.Descriptions, List(p.DescriptionsLength, p.Descriptions, s => s));
            AddAll(information.ObjectTypes, List(p.ObjectTypesLength, p.ObjectTypes, s => s));
            AddAll(information.Bindings, List(p.BindingsLength, i => p.Bindings(i).Value, b => new ProductBinding(b.EntityId, b.ProductInformationId)));
            return information;
        }

        /// <summary>
        /// Adds items one by one because the target collections are exposed only as IList. Null
        /// input adds nothing.
        /// </summary>
        private static void AddAll<T>(IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items ?? Enumerable.Empty<T>())
                list.Add(item);
        }
    }
}
