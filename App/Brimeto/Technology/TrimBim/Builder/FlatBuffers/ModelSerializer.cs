/*
 * Turns the model builder's geometry, entities, property sets, product information, map
 * conversions and metadata into one FlatBuffers buffer. Serialize writes each section through its
 * own helper, innermost data first, and creates the root Model table and finishes the buffer last.
 * Structs and Strings are the shared helpers that turn lists into vectors that keep list order.
 * One FlatBufferBuilder is passed through every helper, so each vector or table must be ended
 * before another is begun. Null strings are written as empty strings, so a reader sees no
 * difference between the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers
{
    /// <summary>
    /// Writes the content of a model builder as a .trb byte array (the FlatBuffers schema
    /// Fbs/TrimBim.fbs). Every child object is finished before the table that refers to it starts.
    /// </summary>
    public class ModelSerializer
    {
        /// <summary>
        /// Read only when Serialize runs, so the output reflects the builder's content at that
        /// moment, not at construction.
        /// </summary>
        private readonly IModelBuilder _modelBuilder;

        public ModelSerializer(IModelBuilder modelBuilder)
        {
            _modelBuilder = modelBuilder;
        }

        public byte[] Serialize()
        {
            // 1024 is only the starting capacity; the FlatBuffers builder grows its buffer when
            // more space is needed.
            var builder = new FlatBufferBuilder(1024);
            // Geometry, entities and properties are each finished here, before Model.CreateModel
            // starts the root table, because FlatBuffers cannot open a nested object while a table
            // is being built.
            var geometry = WriteGeometry(builder, _modelBuilder.GeometryStorage);
            var entities = WriteEntities(builder, _modelBuilder.EntityBuilder);
            var properties = Fbs.Properties.CreateProperties(builder,
                WritePropertySets(builder, _modelBuilder.PropertiesBuilder.PropertySets),
                WriteProductInformation(builder, _modelBuilder.ProductInformationBuilder.ProductInformation));
            // Each map conversion becomes its own table. ToArray forces the Select to run now, so
            // every table is ended before the vector of their offsets starts.
            var mapConversions = builder.CreateVectorOfTables(_modelBuilder.MapConversionBuilder.MapConversions
                .Select(m => Fbs.MapConversion.CreateMapConversion(builder, m.Eastings, m.Northings, m.OrthogonalHeight, m.XAxisAbscissa, m.XAxisOrdinate, m.Scale))
                .ToArray());
            var metadataEntries = builder.CreateVectorOfTables(_modelBuilder.MetadataBuilder.Entries
                .Select(e => Fbs.MetadataEntry.CreateMetadataEntry(builder, builder.CreateString(e.Key ?? string.Empty), builder.CreateString(e.Value ?? string.Empty)))
                .ToArray());
            // The root table only stores the five offsets made above. FinishModelBuffer marks it
            // as the buffer's root, which must happen once and last.
            var model = Fbs.Model.CreateModel(builder, geometry, entities, properties, mapConversions, metadataEntries);
            Fbs.Model.FinishModelBuffer(builder, model);
            // The builder fills its buffer from the end toward the start. SizedByteArray returns a
            // copy of just the used bytes.
            return builder.SizedByteArray();
        }

        /// <summary>
        /// Every argument is evaluated, left to right, before CreateGeometry opens its table, so
        /// the order of the variables here is the order in which the sections land in the buffer.
        /// </summary>
        private static Offset<Fbs.Geometry> WriteGeometry(FlatBufferBuilder builder, GeometryStorage storage)
        {
            // The size and alignment passed to Structs must equal the byte size and alignment of
            // the schema struct that the lambda writes; otherwise the vector length and the data
            // disagree.
            var instances = Structs(builder, storage.Instances, 20, 4, i => Fbs.GeometryInstance.CreateGeometryInstance(builder, i.EntityId, i.DefinitionId, i.LocalPlacementId, i.SurfaceMaterialId, i.LayerId));
            var definitions = Structs(builder, storage.Definitions, 56, 8, d => Fbs.GeometryDefinition.CreateGeometryDefinition(builder, (byte)d.Type, d.Index,
                d.BoundingBox.Min.X, d.BoundingBox.Min.Y, d.BoundingBox.Min.Z, d.BoundingBox.Max.X, d.BoundingBox.Max.Y, d.BoundingBox.Max.Z));
            // Placements are structs, so WritePlacement can be used as the writer for each
            // element.
            var placements = Structs(builder, storage.LocalPlacements, 104, 8, p => WritePlacement(builder, p));
            var layers = Strings(builder, storage.Layers);
            // The cast to uint keeps all 32 bits of the signed ARGB value: a colour with alpha 255
            // is negative as an int and becomes a large positive uint.
            var materials = Structs(builder, storage.SurfaceMaterialStorage.Materials, 20, 4, m => Fbs.SurfaceMaterial.CreateSurfaceMaterial(builder,
                (uint)m.Color.ToArgb(), m.TextureId, (byte)m.Sidedness, (byte)m.LineStyle, m.Metallic, m.Roughness));
            var textures = builder.CreateVectorOfTables(storage.SurfaceMaterialStorage.Textures
                .Select(t => Fbs.Texture.CreateTexture(builder, Fbs.Texture.CreateDataVector(builder, t))).ToArray());
            var breps = builder.CreateVectorOfTables(storage.FacetedBReps.Select(b => Fbs.BRep.CreateBRep(builder,
                builder.SerializeVertices(b.Vertices), builder.SerializeOuterWires(b.OuterWires), builder.SerializeInnerWires(b.InnerWires))).ToArray());
            var brepsWithNormals = builder.CreateVectorOfTables(storage.FacetedBRepsWithNormals.Select(b => Fbs.BRepWithNormals.CreateBRepWithNormals(builder,
                builder.SerializeVerticesWithNormals(b.FacetedBRep.Vertices, b.Normals),
                builder.SerializeOuterWires(b.FacetedBRep.OuterWires), builder.SerializeInnerWires(b.FacetedBRep.InnerWires))).ToArray());
            var brepsWithTexture = builder.CreateVectorOfTables(storage.FacetedBRepsWithTexture.Select(b => Fbs.BRepWithUV.CreateBRepWithUV(builder,
                builder.SerializeVerticesWithTexture(b.FacetedBRep.Vertices, b.TextureCoordinates),
                builder.SerializeOuterWires(b.FacetedBRep.OuterWires), builder.SerializeInnerWires(b.FacetedBRep.InnerWires))).ToArray());
            // Inside one mesh, each Structs call runs its own StartVector and EndVector before the
            // next one begins. Positions and normals are written as three floats each, giving 12
            // bytes with 4-byte alignment; the normals are narrowed from double to float here.
            var meshes = builder.CreateVectorOfTables(storage.TriangleMeshes.Select(m => Fbs.TriangleMesh.CreateTriangleMesh(builder,
                Structs(builder, m.Positions, 12, 4, p => builder.SerializeAsFloat(p)),
                Structs(builder, m.Normals, 12, 4, n => Fbs.Vec3f.CreateVec3f(builder, (float)n.X, (float)n.Y, (float)n.Z)),
                Structs(builder, m.Vertices, 4, 2, v => Fbs.TriangleMeshVertex.CreateTriangleMeshVertex(builder, v.PositionIndex, v.NormalIndex)),
                Fbs.TriangleMesh.CreateIndicesVector(builder, m.Indices))).ToArray());
            var texturedMeshes = builder.CreateVectorOfTables(storage.TexturedTriangleMeshes.Select(m => Fbs.TexturedTriangleMesh.CreateTexturedTriangleMesh(builder,
                Structs(builder, m.Positions, 12, 4, p => builder.SerializeAsFloat(p)),
                Structs(builder, m.Normals, 12, 4, n => Fbs.Vec3f.CreateVec3f(builder, (float)n.X, (float)n.Y, (float)n.Z)),
                Structs(builder, m.UVs, 8, 4, uv => Fbs.Vec2f.CreateVec2f(builder, (float)uv.X, (float)uv.Y)),
                Structs(builder, m.Vertices, 4, 2, v => Fbs.TexturedTriangleMeshVertex.CreateTexturedTriangleMeshVertex(builder, v.PositionUvIndex, v.NormalIndex)),
                Fbs.TexturedTriangleMesh.CreateIndicesVector(builder, m.Indices))).ToArray());
            var sweptDiskSolids = builder.CreateVectorOfTables(storage.SweptDiskSolidContainers.Select(c => Fbs.SweptDiskSolidContainer.CreateSweptDiskSolidContainer(builder,
                builder.SerializeDirectrixes(c), builder.SerializeRadiuses(c))).ToArray());
            var graphics = builder.CreateVectorOfTables(storage.GraphicsContainers.Select(g => Fbs.GraphicsContainer.CreateGraphicsContainer(builder,
                Structs(builder, g.Segments, 24, 4, s => builder.SerializeAsFloat(s)),
                Structs(builder, g.Arcs, 44, 4, a => builder.SerializeAsFloat(a)))).ToArray());
            var alignmentCurves = builder.CreateVectorOfTables(storage.AlignmentCurves.Select(a => Fbs.AlignmentCurve.CreateAlignmentCurve(builder,
                builder.CreateString(a.Name ?? string.Empty), builder.Serialize(a.HorizontalCurve), builder.Serialize(a.VerticalCurve))).ToArray());
            return Fbs.Geometry.CreateGeometry(builder, instances, definitions, placements, layers, materials, textures,
                breps, brepsWithNormals, brepsWithTexture, meshes, texturedMeshes, sweptDiskSolids, graphics, alignmentCurves);
        }

        /// <summary>
        /// Entities are written in list order, so entity i in the buffer is the entity whose handle
        /// Id is i.
        /// </summary>
        private static Offset<Fbs.Entities> WriteEntities(FlatBufferBuilder builder, EntityBuilder entityBuilder)
        {
            var entities = new Offset<Fbs.EntityInformation>[entityBuilder.EntityInformations.Count];
            for (var i = 0; i < entities.Length; i++)
            {
                var entity = entityBuilder.EntityInformations[i];
                var type = Fbs.IdentifierType.None;
                // Offsets that no identifier case sets stay at their default of 0, which equals
                // each field's default, so the field is left out of the table. An identifier of
                // any other type is written as None with no payload.
                VectorOffset guid = default, values = default;
                StringOffset text = default;
                switch (entity.Identifier)
                {
                    case GuidIdentifier guidIdentifier:
                        type = Fbs.IdentifierType.Guid;
                        // Guid.ToByteArray gives the 16 bytes in .NET order, with the first three
                        // groups little-endian, so a reader must use the same order to rebuild the
                        // Guid.
                        guid = Fbs.EntityInformation.CreateGuidVector(builder, guidIdentifier.Guid.ToByteArray());
                        break;
                    case DwgHandleIdentifier dwgHandle:
                        type = Fbs.IdentifierType.DwgHandle;
                        // A DWG handle is stored as a one-element values vector, sharing the field
                        // that spatial hashes use.
                        values = Fbs.EntityInformation.CreateValuesVector(builder, new[] { dwgHandle.Handle });
                        break;
                    case SpatialHashIdentifier spatialHash:
                        type = Fbs.IdentifierType.SpatialHash;
                        values = Fbs.EntityInformation.CreateValuesVector(builder, spatialHash.Hash);
                        break;
                    case StringIdentifier stringIdentifier:
                        type = Fbs.IdentifierType.String;
                        text = builder.CreateString(stringIdentifier.StringValue ?? string.Empty);
                        break;
                }

                // The class name string is created before StartEntityInformation, like the other
                // strings and vectors, because none can be created while the table is open.
                var className = builder.CreateString(entity.ClassName ?? string.Empty);
                Fbs.EntityInformation.StartEntityInformation(builder);
                Fbs.EntityInformation.AddIdentifierType(builder, type);
                Fbs.EntityInformation.AddGuid(builder, guid);
                Fbs.EntityInformation.AddValues(builder, values);
                Fbs.EntityInformation.AddText(builder, text);
                Fbs.EntityInformation.AddClassName(builder, className);
                // The placement is a struct stored inline in the table, so it is written right
                // here as the argument, directly before it is added, rather than beforehand with
                // the strings.
                Fbs.EntityInformation.AddGlobalPlacement(builder, WritePlacement(builder, entity.GlobalPlacement));
                entities[i] = Fbs.EntityInformation.EndEntityInformation(builder);
            }

            var entitiesVector = builder.CreateVectorOfTables(entities);
            // Each hierarchy node holds three uint values (parent id, child id and type), so 3 × 4
            // = 12 bytes with 4-byte alignment.
            var hierarchy = Structs(builder, entityBuilder.HierarchyNodes, 12, 4, n => Fbs.HierarchyNode.CreateHierarchyNode(builder, n.ParentId, n.ChildId, n.Type));
            return Fbs.Entities.CreateEntities(builder, entitiesVector, hierarchy);
        }

        private static Offset<Fbs.PropertySets> WritePropertySets(FlatBufferBuilder builder, PropertySets sets)
        {
            var setNames = Strings(builder, sets.PropertySetNames);
            var propertyNames = Strings(builder, sets.PropertyNames);
            var definitions = builder.CreateVectorOfTables(sets.PropertySetDefinitions.Select(d => Fbs.PropertySetDefinition.CreatePropertySetDefinition(builder, d.NameId,
                Structs(builder, d.Properties, 8, 4, p => Fbs.SinglePropertyDefinition.CreateSinglePropertyDefinition(builder, p.PropertyNameId, (uint)p.Type)))).ToArray());
            var bindings = builder.CreateVectorOfTables(sets.PropertySetBindings.Select(b => Fbs.PropertySetBinding.CreatePropertySetBinding(builder, b.PropertySetDefinitionId,
                Fbs.PropertySetBinding.CreateEntityIdsVector(builder, b.EntityIds.ToArray()),
                Fbs.PropertySetBinding.CreateValuesVector(builder, b.Values.ToArray()))).ToArray());
            // Angles are written as radians. Date-times are written as Ticks, the count of
            // 100-nanosecond intervals since 0001-01-01, with no time zone kept.
            return Fbs.PropertySets.CreatePropertySets(builder, setNames, propertyNames, definitions, bindings,
                Fbs.PropertySets.CreateLengthMeasuresVector(builder, sets.LengthMeasures.ToArray()),
                Fbs.PropertySets.CreateAreaMeasuresVector(builder, sets.AreaMeasures.ToArray()),
                Fbs.PropertySets.CreateVolumeMeasuresVector(builder, sets.VolumeMeasures.ToArray()),
                Fbs.PropertySets.CreateMassMeasuresVector(builder, sets.MassMeasures.ToArray()),
                Fbs.PropertySets.CreateAngleMeasuresVector(builder, sets.AngleMeasures.Select(a => a.Radians).ToArray()),
                Strings(builder, sets.StringValues),
                Fbs.PropertySets.CreateDoubleValuesVector(builder, sets.DoubleValues.ToArray()),
                Fbs.PropertySets.CreateDateTimeValuesVector(builder, sets.DateTimeValues.Select(d => d.Ticks).ToArray()));
        }

        private static Offset<Fbs.ProductInformation> WriteProductInformation(FlatBufferBuilder builder, ProductInformation information)
        {
            // Creation and last-modified dates are written as Ticks, like the date-time property
            // values.
            var history = builder.CreateVectorOfTables(information.History.Select(h => Fbs.History.CreateHistory(builder, h.CreationDate.Ticks, h.LastModifiedDate.Ticks,
                builder.CreateString(h.ChangeAction ?? string.Empty), builder.CreateString(h.State ?? string.Empty))).ToArray());
            var owners = builder.CreateVectorOfTables(information.Owners.Select(o => Fbs.Owner.CreateOwner(builder,
                builder.CreateString(o.User ?? string.Empty), builder.CreateString(o.Application ?? string.Empty))).ToArray());
            var products = Structs(builder, information.Products, 20, 4, p => Fbs.Product.CreateProduct(builder, p.OwnerId, p.HistoryId, p.NameId, p.DescriptionId, p.ObjectTypeId));
            var names = Strings(builder, information.Names);
            var descriptions = Strings(builder, information.Descriptions);
            var objectTypes = Strings(builder, information.ObjectTypes);
            var bindings = Structs(builder, information.Bindings, 8, 4, b => Fbs.ProductBinding.CreateProductBinding(builder, b.EntityId, b.ProductInformationId));
            return Fbs.ProductInformation.CreateProductInformation(builder, history, owners, products, names, descriptions, objectTypes, bindings);
        }

        /// <summary>
        /// This writes a struct, so it may only be called where a struct is expected: as a Structs
        /// writer or directly before AddGlobalPlacement. The three axes, the origin and the scale
        /// are written in that order.
        /// </summary>
        private static Offset<Fbs.Placement> WritePlacement(FlatBufferBuilder builder, AffineTransform3 p) =>
            Fbs.Placement.CreatePlacement(builder, p.AxisX.X, p.AxisX.Y, p.AxisX.Z, p.AxisY.X, p.AxisY.Y, p.AxisY.Z,
                p.AxisZ.X, p.AxisZ.Y, p.AxisZ.Z, p.Origin.X, p.Origin.Y, p.Origin.Z, p.Scale);

        /// <summary>
        /// A vector of structs; they are written back to front so that the vector keeps the list order.
        /// </summary>
        private static VectorOffset Structs<T, TStruct>(FlatBufferBuilder builder, IList<T> items, int size, int alignment, Func<T, Offset<TStruct>> write) where TStruct : struct
        {
            // StartVector reserves and aligns space for items.Count elements of the given size. An
            // empty list still gives an empty vector, not a missing field.
            builder.StartVector(size, items.Count, alignment);
            // FlatBuffers builds from the end toward the start, so writing the last item first
            // leaves item 0 at the front of the vector.
            for (var i = items.Count - 1; i >= 0; i--)
            {
                // The writer must emit exactly one struct of the stated size per item and nothing
                // else, since EndVector takes the count from StartVector.
                write(items[i]);
            }

            return builder.EndVector();
        }

        /// <summary>
        /// Builds a vector of string offsets, each 4 bytes with 4-byte alignment.
        /// </summary>
        private static VectorOffset Strings(FlatBufferBuilder builder, IList<string> texts)
        {
            // All strings are created before the vector starts, because no other object can be
            // written while a vector is open.
            var offsets = texts.Select(t => builder.CreateString(t ?? string.Empty)).ToArray();
            builder.StartVector(4, offsets.Length, 4);
            for (var i = offsets.Length - 1; i >= 0; i--)
            {
                // AddOffset turns each absolute string offset into one relative to its slot. Going
                // in reverse keeps the strings in list order.
                builder.AddOffset(offsets[i].Value);
            }

            return builder.EndVector();
        }
    }
}
