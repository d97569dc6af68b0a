/*
 * Combines one or more source trimbim models into a single shared model builder and serialises the
 * result as FlatBuffers bytes. Each Add call filters the source by disabled layers, hidden
 * entities and custom colours, then copies the kept entities, geometry definitions, materials and
 * instances, remapping every source index to a handle in the target builder. Optional callbacks
 * can replace the geometry of individual instances. Property sets, product information, map
 * conversions, metadata and hierarchy nodes are copied only when the matching include flags are
 * set. A separate static helper picks the entities nearest a point until an estimated byte budget
 * is reached, and its result can feed the entity-filtering Add overload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Topology;
using Brimeto.Technology.TrimBim.Builder;
using Brimeto.Technology.TrimBim.Builder.FlatBuffers;

namespace Brimeto.Technology.TrimBim.Tools
{
    /// <summary>
    /// Merges many trimbim models into a single model
    /// </summary>
    public class TrimBimMerger
    {
        /// <summary>
        /// Target builder that every Add call writes into and that Result serialises; content from
        /// all added models accumulates here.
        /// </summary>
        private readonly TrimBimModelBuilder _modelBuilder;
        /// <summary>
        /// Maps a layer name to its handle in the target builder and persists across Add calls, so
        /// models that share a layer name end up on one merged layer.
        /// </summary>
        private readonly Dictionary<string, LayerHandle> _layerHandles = new Dictionary<string, LayerHandle>();

        /// <summary>
        /// Constructor
        /// </summary>
        public TrimBimMerger()
        {
            _modelBuilder = new TrimBimModelBuilder();
            GraphicsContainerModifierCallback = null;
            FacetedBRepModifierCallback = null;
            TriangleMeshModifierCallback = null;
        }

        /// <summary>
        /// Constructor using existing model builder
        /// </summary>
        public TrimBimMerger(TrimBimModelBuilder modelBuilder)
        {
            // The given builder is used directly, so anything merged here lands in the caller's
            // builder alongside what it already holds.
            _modelBuilder = modelBuilder;
            GraphicsContainerModifierCallback = null;
            FacetedBRepModifierCallback = null;
            TriangleMeshModifierCallback = null;
        }

        /// <summary>
        /// A callback function that can be assigned to modify a single GraphicsContainer from a source model
        /// without modifying the original one.
        /// This callback should return a GraphicsContainer for all instances in the model.
        /// <para>
        /// IModel The model being added from,
        /// uint definitionId,
        /// AffineTransform3 The global placement of the instance,
        /// returns A graphics container if an instance affected/was modified otherwise null.
        /// </para>
        /// </summary>
        public Func<IModel, uint, AffineTransform3, GraphicsContainer> GraphicsContainerModifierCallback { get;set; }

        /// <summary>
        /// A callback function that can be assigned to modify a single FacetedBRep from a source model
        /// without modifying the original one.
        /// This callback should return a FacetedBrep for all instances in the model.
        /// <para>
        /// IModel The model being added from,
        /// uint definitionId,
        /// AffineTransform3 The global placement of the instance,
        /// returns A faceted brep if an instance affected/was modified otherwise null.
        /// </para>
        /// </summary>
        public Func<IModel, uint, AffineTransform3, FacetedBRep> FacetedBRepModifierCallback { get; set; }

        /// <summary>
        /// A callback function that can be assigned to modify a single TriangleMesh from a source model
        /// without modifying the original one.
        /// This callback should return a TriangleMesh for all instances in the model.
        /// <para>
        /// IModel The model being added from,
        /// uint definitionId,
        /// AffineTransform3 The global placement of the instance,
        /// returns A triangle mesh if an instance affected/was modified otherwise null.
        /// </para>
        /// </summary>
        public Func<IModel, uint, AffineTransform3, TriangleMesh> TriangleMeshModifierCallback { get; set; }

        /// <summary>
        /// Add a model with the given placement
        /// </summary>
        public void Add(IModel model, AffineTransform3 modelPlacement)
        {
            // Adds everything: no disabled layers, no hidden entities, no custom colours and every
            // include flag.
            Add(model, modelPlacement, Enumerable.Empty<string>(), Enumerable.Empty<uint>(), TrimBimMergerInclude.All);
        }

        /// <summary>
        /// Add an model with the given placement, using only the given set of entities
        /// </summary>
        public void Add(IModel model, AffineTransform3 modelPlacement, IEnumerable<uint> includeEntities, TrimBimMergerInclude includeOptions)
        {
            // Turns the include list into an exclusion list, because the full Add overload works
            // in terms of hidden entities.
            var includeSet = new HashSet<uint>(includeEntities);

            var hiddenEntities = new List<uint>();
            // Entity ids run from 0 to the entity count minus one; ids in includeEntities outside
            // that range have no effect, and an empty include list hides every entity, so nothing
            // is copied.
            for (uint entityId = 0; entityId < model.Entities.EntityInformations.Count; entityId++)
            {
                if(!includeSet.Contains(entityId))
                    hiddenEntities.Add(entityId);
            }

            Add(model, modelPlacement, Enumerable.Empty<string>(), hiddenEntities, includeOptions);
        }

        /// <summary>
        /// Add a model with the given placement, leaving out the disabled layers and hidden entities
        /// </summary>
        public void Add(IModel model, AffineTransform3 modelPlacement, IEnumerable<string> disabledLayers, IEnumerable<uint> hiddenEntities, TrimBimMergerInclude includeOptions)
        {
            // An empty colour map means every kept instance reuses its copied source material.
            Add(model, modelPlacement, disabledLayers, hiddenEntities, new Dictionary<uint, Color>(0), includeOptions);
        }

        /// <summary>
        /// Add a model with the given placement, leaving out the disabled layers and hidden entities
        /// </summary>
        public void Add(IModel model, AffineTransform3 modelPlacement, IEnumerable<string> disabledLayers, IEnumerable<uint> hiddenEntities, IDictionary<uint, Color> customColors, TrimBimMergerInclude includeOptions)
        {
            // All sets below hold source-model indices and live only for this call; they decide
            // what is copied before anything is written to the target builder.
            var includedEntities = new HashSet<uint>();
            var referencedEntities = new HashSet<uint>();
            var includedInstances = new HashSet<uint>();
            // Holds only definitions that can be bulk-copied up front; definitions whose type has
            // a modifier callback are resolved per instance later.
            var newDefinitions = new HashSet<uint>();
            var includedMaterials = new HashSet<uint>();
            var disabledLayerSet = new HashSet<string>(disabledLayers);
            var hiddenEntitySet = new HashSet<uint>(hiddenEntities);
            // Each instance is kept only when its layer is enabled and its entity is not hidden;
            // every instance's entity is still recorded in referencedEntities so the entity pass
            // below can tell referenced entities from those with no geometry.
            for (uint i = 0; i < model.Geometry.Instances.Count; ++i)
            {
                var instance = model.Geometry.Instances[(int)i];

                // Recorded whether or not the instance survives filtering, so an entity whose
                // instances all sit in disabled layers still counts as referenced and is dropped.
                referencedEntities.Add(instance.EntityId);

                // Instances store a layer index, while disabledLayers is matched against the layer
                // name it resolves to.
                var layer = model.Geometry.Layers[(int)instance.LayerId];
                if (!disabledLayerSet.Contains(layer) && !hiddenEntitySet.Contains(instance.EntityId))
                {
                    includedInstances.Add(i);
                    includedEntities.Add(instance.EntityId);
                    // customColors is keyed by instance index; an instance with a custom colour
                    // gets a generated material, so its source material is copied only if some
                    // other kept instance uses it without one.
                    if (!customColors.ContainsKey(i))
                        includedMaterials.Add(instance.SurfaceMaterialId);
                    var definition = model.Geometry.Definitions[(int)instance.DefinitionId];
                    // A definition goes to the bulk copy only when no callback is set for its
                    // type; for example, a FacetedBrep definition is held back whenever
                    // FacetedBRepModifierCallback is assigned, even if the callback later returns
                    // null.
                    if ((definition.Type != GeometryType.GraphicsContainer || GraphicsContainerModifierCallback == null) &&
                        (definition.Type != GeometryType.FacetedBrep || FacetedBRepModifierCallback == null) &&
                        (definition.Type != GeometryType.TriangleMesh || TriangleMeshModifierCallback == null))
                        newDefinitions.Add(instance.DefinitionId);
                }
            }

            var entityHandles = new Dictionary<uint, EntityHandle>();
            for (uint i = 0; i < model.Entities.EntityInformations.Count; i++)
            {
                // Example: entity 5 is not hidden and no instance points at it, so it is kept as a
                // geometry-less entity; entity 6 is referenced only by instances in a disabled
                // layer, so it is neither included nor kept.
                var keptWithoutGeometry = (!hiddenEntitySet.Contains(i) && !referencedEntities.Contains(i));

                if (// is referenced by an added model geometry instance
                    includedEntities.Contains(i) ||
                    // is not hidden and is not referenced by any geometry instance
                    keptWithoutGeometry)
                {
                    var entityInfo = model.Entities.EntityInformations[(int) i];
                    // Entity placements are moved into the merged model's frame by applying the
                    // model placement to each entity's global placement.
                    var globalPlacement = modelPlacement.Transform(entityInfo.GlobalPlacement);
                    var newEntityInfo = new EntityInformation(entityInfo.Identifier, entityInfo.ClassName, globalPlacement);
                    // Source entity id to target handle; instances, property sets, product
                    // bindings and hierarchy nodes all look entities up here, so anything not
                    // present is treated as removed.
                    entityHandles.Add(i, _modelBuilder.EntityBuilder.Add(newEntityInfo));
                }
            }

            // Copy unmodified geometry definitions referenced by instances in the included layers
            var geometryBuilder = new GeometryBuilder(_modelBuilder);
            // Returns a map from source definition id to the new definition handle, with the
            // geometry scaled by the model placement's scale.
            var unmodifiedDefinitions = geometryBuilder.CopyGeometry(model, newDefinitions, modelPlacement.Scale);


            // Number of textures already in the target before this model is added; copied texture
            // positions are offset by it to form target texture ids.
            var createdTextureCount = (uint)_modelBuilder.GeometryStorage.SurfaceMaterialStorage.Textures.Count;
            // Maps source texture id to its position among the textures copied in this call;
            // material texture ids are remapped through it.
            var copiedTextures = CreateTextures(model, includedInstances, includedMaterials);

            // Copy materials referenced by any instance in this model
            var materialsHandles = new Dictionary<uint, SurfaceMaterialHandle>();
            // Only materials used by at least one kept instance without a custom colour are
            // copied, and each gets one target handle.
            for (uint i = 0; i < model.Geometry.SurfaceMaterials.Materials.Count; i++)
            {
                if (includedMaterials.Contains(i))
                {
                    var material = model.Geometry.SurfaceMaterials.Materials[(int)i];
                    // Update texture index for new builder
                    var textureId = material.TextureId;
                    // uint.MaxValue marks a material without a texture; any other id is remapped,
                    // and an id absent from copiedTextures becomes uint.MaxValue.
                    if (textureId < uint.MaxValue)
                    {
                        textureId = uint.MaxValue;
                        if (copiedTextures.ContainsKey(material.TextureId))
                        {
                            // Example: with 3 textures already in the target and source texture 7
                            // copied at position 0, the material's new texture id is 3.
                            textureId = createdTextureCount + copiedTextures[material.TextureId];
                        }
                    }
                    // Every material field except the texture id is carried over unchanged.
                    var newMaterial = new SurfaceMaterial(material.Color, textureId, material.Sidedness, material.LineStyle, material.Metallic, material.Roughness);
                    var materialHandle = _modelBuilder.GeometryBuilder.SurfaceMaterialBuilder.Add(newMaterial);
                    materialsHandles.Add(i, materialHandle);
                }
            }
            
            var newDefinitionHandles = new Dictionary<uint, GeometryDefinitionHandle>();
            // Shares one target material among custom-coloured instances of this call whose
            // generated materials compare equal, rather than adding a copy per instance.
            var newMaterials = new Dictionary<SurfaceMaterial, SurfaceMaterialHandle>();
            foreach (var instanceId in includedInstances)
            {
                var instance = model.Geometry.Instances[(int)instanceId];
                var layer = model.Geometry.Layers[(int)instance.LayerId];
                // Always present, because an included instance adds its entity to
                // includedEntities, which the entity pass keeps.
                var entityHandle = entityHandles[instance.EntityId];
                var placement = model.Geometry.LocalPlacements[(int)instance.LocalPlacementId];
                // Only the origin is scaled; the axes stay as they are, since the copied geometry
                // itself is already scaled by the same factor.
                var scaledPlacement = new AffineTransform3(placement.AxisX, placement.AxisY, placement.AxisZ, placement.Origin*modelPlacement.Scale);
                GeometryDefinitionHandle geometryDefinitionHandle;
                // A miss means the definition's type has a modifier callback, so the handle is
                // resolved, and possibly replaced, per instance.
                if (!unmodifiedDefinitions.TryGetValue(instance.DefinitionId, out geometryDefinitionHandle))
                {
                    geometryDefinitionHandle = GetGeometryDefinitionHandle(modelPlacement, model, instanceId, instance.DefinitionId, newDefinitionHandles, geometryBuilder);
                }

                SurfaceMaterialHandle materialHandle;
                // A custom colour replaces the colour and drops any texture, while sidedness, line
                // style, metallic and roughness come from the instance's source material.
                if (customColors.TryGetValue(instanceId, out var customColor))
                {
                    var baseMaterial = model.Geometry.SurfaceMaterials.Materials[(int)instance.SurfaceMaterialId];
                    var customMaterial = new SurfaceMaterial(customColor, uint.MaxValue, baseMaterial.Sidedness, baseMaterial.LineStyle, baseMaterial.Metallic, baseMaterial.Roughness);
                    if (!newMaterials.TryGetValue(customMaterial, out materialHandle))
                    {
                        materialHandle = _modelBuilder.GeometryBuilder.SurfaceMaterialBuilder.Add(customMaterial);
                        newMaterials.Add(customMaterial, materialHandle);
                    }
                    
                }
                else
                {
                    // Present because the first loop queued this material for copying whenever the
                    // instance has no custom colour.
                    materialHandle = materialsHandles[instance.SurfaceMaterialId];
                }
                // Layers are created lazily, so only layers that hold at least one kept instance
                // appear in the target.
                var layerHandle = GetLayerHandle(layer);
                _modelBuilder.GeometryBuilder.GeometryInstanceBuilder.Add(entityHandle, scaledPlacement, geometryDefinitionHandle, materialHandle, layerHandle);
            }

            // Property sets and product information are filtered through entityHandles, so they
            // follow the entity filtering above.
            if (includeOptions.HasFlag(TrimBimMergerInclude.Properties))
            {
                CopyPropertySets(_modelBuilder, model, entityHandles);
                CopyProductInformation(_modelBuilder, model, entityHandles);
            }

            if (includeOptions.HasFlag(TrimBimMergerInclude.MapConversions))
            {
                // Map conversions and metadata are copied as a whole and are not filtered by
                // layers or entities.
                foreach (var mapConversion in model.MapConversions)
                {
                    _modelBuilder.MapConversionBuilder.Add(mapConversion);
                }
            }

            if (includeOptions.HasFlag(TrimBimMergerInclude.MetadataEntries))
            {
                foreach (var metaDataEntry in model.MetadataEntries)
                {
                    _modelBuilder.MetadataBuilder.Add(metaDataEntry.Key, metaDataEntry.Value);
                }
            }

            if (includeOptions.HasFlag(TrimBimMergerInclude.HierarchyNodes))
            {
                foreach (var node in model.Entities.HierarchyNodes)
                {
                    // A hierarchy link is kept only when both its parent and its child survived
                    // filtering; links touching a removed entity are dropped.
                    if (entityHandles.ContainsKey(node.ParentId) &&
                        entityHandles.ContainsKey(node.ChildId))
                    {
                        var parentHandle = entityHandles[node.ParentId];
                        var childHandle = entityHandles[node.ChildId];
                        _modelBuilder.EntityBuilder.AddHierarchyNode(parentHandle, childHandle, node.Type);
                    }
                }
            }
        }

        private Dictionary<uint, uint> CreateTextures(IModel model, HashSet<uint> visibleInstances, HashSet<uint> visibleMaterials)
        {
            var copiedTextures = new Dictionary<uint, uint>();
            return copiedTextures;
        }

        /// <summary>
        /// Resolves the definition handle for one instance whose definition type has a modifier
        /// callback, falling back to a shared copy of the source definition when the callback
        /// returns null.
        /// </summary>
        private GeometryDefinitionHandle GetGeometryDefinitionHandle(AffineTransform3 modelPlacement, IModel model, uint instanceId, uint definitionId,
            Dictionary<uint, GeometryDefinitionHandle> unmodifiedDefinitions, GeometryBuilder geometryBuilder)
        {
            // Check against modifications
            GeometryDefinitionHandle geometryDefinitionHandle = null;
            // The callback receives the placement of the instance in the merged frame, so
            // replacement geometry can be computed in global coordinates.
            var globalPlacement = PrimitiveBuilder.GetInstanceGlobalPlacement(modelPlacement, model, instanceId);
            var geometryDefinition = model.Geometry.Definitions[(int)definitionId];
            // At most one branch runs, matching the definition type; other types leave the handle
            // null and fall through to the copy below.
            if (geometryDefinition.Type == GeometryType.GraphicsContainer && GraphicsContainerModifierCallback != null)
            {
                // The callback is passed the source model, the instance index and the global
                // placement; a non-null return replaces the geometry for this instance only.
                var graphicsContainer  = GraphicsContainerModifierCallback(model, instanceId, globalPlacement);
                if (graphicsContainer != null)
                {
                    // Each replaced instance gets its own new definition; these handles are not
                    // cached, so two instances of one definition can end up with two different
                    // geometries.
                    geometryDefinitionHandle = _modelBuilder.GeometryBuilder.GeometryDefinitionBuilder.Add(graphicsContainer);
                }
            }
            else if (geometryDefinition.Type == GeometryType.FacetedBrep && FacetedBRepModifierCallback != null)
            {
                var facetedBRep = FacetedBRepModifierCallback(model, instanceId, globalPlacement);
                if (facetedBRep != null)
                {
                    geometryDefinitionHandle = _modelBuilder.GeometryBuilder.GeometryDefinitionBuilder.Add(facetedBRep);
                }
            }
            else if (geometryDefinition.Type == GeometryType.TriangleMesh && TriangleMeshModifierCallback != null)
            {
                var triangleMesh = TriangleMeshModifierCallback(model, instanceId, globalPlacement);
                if (triangleMesh != null)
                {
                    geometryDefinitionHandle = _modelBuilder.GeometryBuilder.GeometryDefinitionBuilder.Add(triangleMesh);
                }
            }

            // Not modified, check if the definition is already copied
            if (geometryDefinitionHandle == null && !unmodifiedDefinitions.TryGetValue(definitionId, out geometryDefinitionHandle))
            {
                // Not copied yet, copy it
                var newDefinitions = geometryBuilder.CopyGeometry(model, new[] { definitionId }, modelPlacement.Scale);
                // The single-definition copy returns a map keyed by the requested id, so the new
                // handle is read back by that id.
                geometryDefinitionHandle = newDefinitions[definitionId];
                // Cached in the per-call dictionary passed in as unmodifiedDefinitions, so later
                // instances of this definition whose callback returns null reuse this copy instead
                // of copying it again.
                unmodifiedDefinitions[definitionId] = geometryDefinitionHandle;
            }

            return geometryDefinitionHandle;
        }

        /// <summary>
        /// Build the model to a byte array in FlatBuffers format.
        /// </summary>
        /// <returns>The model serialised as a byte array</returns>
        public byte[] Result()
        {
            // Serialises everything added to the builder so far, including any content the builder
            // held before this merger was created.
            var serializer = new ModelSerializer(_modelBuilder);
            var data = serializer.Serialize();
            return data;
        }

        /// <summary>
        /// Returns the target handle for a layer name, adding the layer to the builder the first
        /// time the name is seen by this merger.
        /// </summary>
        private LayerHandle GetLayerHandle(string layer)
        {
            if (!_layerHandles.TryGetValue(layer, out var handle))
            {
                handle = _modelBuilder.GeometryBuilder.LayerBuilder.Add(layer);
                _layerHandles[layer] = handle;
            }
            return handle;
        }

        /// <summary>
        /// Rebuilds each source property set that is bound to at least one kept entity and binds it
        /// only to those kept entities.
        /// </summary>
        private static void CopyPropertySets(IModelBuilder modelBuilder, IModel model, IDictionary<uint, EntityHandle> entityHandles)
        {
            var propertySets = model.Properties.PropertySets;
            foreach (var propertySetBinding in propertySets.PropertySetBindings)
            {
                // Are all entities removed?
                var shouldSkip = true;
                // A binding is skipped when none of its entities were kept; one kept entity is
                // enough to copy the whole property set.
                foreach (var entityId in propertySetBinding.EntityIds)
                {
                    if (entityHandles.ContainsKey(entityId))
                    {
                        shouldSkip = false;
                        break;
                    }
                }
                if (shouldSkip)
                    continue;

                // Some entities are not removed so copy over the propertyset
                var definition = propertySets
                    .PropertySetDefinitions[(int)propertySetBinding.PropertySetDefinitionId];
                var propertySetName = propertySets.PropertySetNames[(int)definition.NameId];
                // A new property set is built for every copied binding, even if several bindings
                // share one source definition.
                var builder = modelBuilder.PropertiesBuilder.CreatePropertySetBuilder(propertySetName);
                for (var i = 0; i < definition.Properties.Count; i++)
                {
                    var property = definition.Properties[i];
                    var propertyName = propertySets.PropertyNames[(int)property.PropertyNameId];
                    // Binding values line up with the definition's properties by position; each
                    // value is either an index into a typed value table or, for some types, the
                    // value itself.
                    var valueIndex = propertySetBinding.Values[i];
                    switch (property.Type)
                    {
                        case PropertyType.AngleType:
                            var angleMeasure = propertySets.AngleMeasures[(int)valueIndex];
                            builder.AddAngleMeasure(propertyName, angleMeasure);
                            break;
                        case PropertyType.AreaType:
                            var areaMeasure = propertySets.AreaMeasures[(int)valueIndex];
                            builder.AddAreaMeasure(propertyName, areaMeasure);
                            break;
                        case PropertyType.BooleanType:
                            // Boolean, integer and logical values are stored directly in the value
                            // slot rather than indexed into a table; any non-zero slot reads as
                            // true.
                            builder.AddBooleanValue(propertyName, valueIndex != 0);
                            break;
                        case PropertyType.DateTimeType:
                            var dateTime = propertySets.DateTimeValues[(int)valueIndex];
                            builder.AddDateTimeValue(propertyName, dateTime);
                            break;
                        case PropertyType.DoubleType:
                            var doubleValue = propertySets.DoubleValues[(int)valueIndex];
                            builder.AddDoubleValue(propertyName, doubleValue);
                            break;
                        case PropertyType.IntType:
                            builder.AddIntValue(propertyName, (int)valueIndex);
                            break;
                        case PropertyType.LengthType:
                            var length = propertySets.LengthMeasures[(int)valueIndex];
                            builder.AddLengthMeasure(propertyName, length);
                            break;
                        case PropertyType.LogicalType:
                            builder.AddLogicalValue(propertyName, (int)valueIndex);
                            break;
                        case PropertyType.MassType:
                            var mass = propertySets.MassMeasures[(int)valueIndex];
                            builder.AddMassMeasure(propertyName, mass);
                            break;
                        case PropertyType.StringType:
                            var text = propertySets.StringValues[(int)valueIndex];
                            builder.AddStringValue(propertyName, text);
                            break;
                        case PropertyType.VolumeType:
                            var volume = propertySets.VolumeMeasures[(int)valueIndex];
                            builder.AddVolumeMeasure(propertyName, volume);
                            break;
                        default:
                            // A property type not handled above throws, which aborts the rest of
                            // this Add call after entities, geometry and instances are already in
                            // the builder.
                            throw new ArgumentOutOfRangeException(nameof(property.Type), property.Type, null);
                    }
                }

                var propertySetHandle = builder.Build();

                // The bound entity list is filtered again so the copied set is attached only to
                // entities present in the target.
                var handles = new List<EntityHandle>();
                foreach (var entityId in propertySetBinding.EntityIds)
                {
                    if (entityHandles.TryGetValue(entityId, out var entityHandle))
                    {
                        handles.Add(entityHandle);
                    }
                }

                modelBuilder.PropertiesBuilder.Bind(propertySetHandle, handles);
            }
        }

        /// <summary>
        /// Copies product information for the kept entities: histories and owners are copied in
        /// full, products only when a kept entity is bound to them.
        /// </summary>
        private static void CopyProductInformation(IModelBuilder modelBuilder, IModel model, IDictionary<uint, EntityHandle> entityHandles)
        {
            var productInformation = model.Properties.ProductInformation;
            var copiedHistories = new List<HistoryHandle>();
            // Every history is copied whether or not a kept entity uses it; the list keeps source
            // order so products can index it by their HistoryId.
            foreach (var history in productInformation.History)
            {
                var h = modelBuilder.ProductInformationBuilder.AddHistory(history);
                copiedHistories.Add(h);
            }

            // Owners are copied the same way, in source order, so product OwnerId values index
            // copiedOwners directly.
            var copiedOwners = new List<OwnerHandle>();
            foreach (var owner in productInformation.Owners)
            {
                var o = modelBuilder.ProductInformationBuilder.AddOwner(owner);
                copiedOwners.Add(o);
            }

            var copiedProducts = new Dictionary<uint, ProductHandle>();
            foreach (var binding in productInformation.Bindings)
            {
                if (entityHandles.TryGetValue(binding.EntityId, out var handle))
                {
                    var productIndex = binding.ProductInformationId;
                    // A product shared by several kept entities is copied once and each binding
                    // reuses the same handle.
                    if (!copiedProducts.TryGetValue(productIndex, out var copy))
                    {
                        var product = productInformation.Products[(int)productIndex];
                        var owner = copiedOwners[(int)product.OwnerId];
                        var history = copiedHistories[(int)product.HistoryId];
                        var name = productInformation.Names[(int)product.NameId];
                        var description = productInformation.Descriptions[(int)product.DescriptionId];
                        var objectType = productInformation.ObjectTypes[(int)product.ObjectTypeId];
                        copy = modelBuilder.ProductInformationBuilder.AddProduct(owner, history, name, description, objectType);
                        copiedProducts.Add(productIndex, copy);
                    }
                    modelBuilder.ProductInformationBuilder.AddBinding(handle, copy);
                }
            }
        }

        /// <summary>
        /// Calculate the closest entities from the given location, up until a specified model size in bytes is produced (for chunked approach)
        /// Size of triangles, vertices, etc etc is all taken into account.
        /// </summary>
        public static List<uint> FindClosestEntities(IModel model, Vector3 location, uint maxSizeInBytes)
        {
            // Entity ids are collected in a set, so an entity with several instances is counted
            // and returned once.
            var result = new HashSet<uint>();

            var size = 0;
            
            var instanceCount = model.Geometry.Instances.Count;
            var distances = new List<Tuple<double, uint>>(instanceCount);
            // Distance is measured from the location to the centre of each instance's bounding
            // box, computed without any merge-time model placement.
            for (uint i = 0; i < instanceCount; i++)
            {
                var instance = model.Geometry.Instances[(int) i];
                var bb = GetBoundingBox(model, instance);
                var distance = location.DistanceTo(bb.Center);
                distances.Add(new Tuple<double, uint>(distance, i));
            }
            // Orders instances from nearest to farthest, so the budget is spent on the closest
            // geometry first.
            distances.Sort((t1, t2) => t1.Item1 < t2.Item1 ? -1 : 1);

            // These sets make each shared resource count once toward the estimate, however many
            // instances use it.
            var assignedInstances = new HashSet<uint>();
            var assignedDefinitions = new HashSet<uint>();
            var assignedLayers = new HashSet<uint>();
            var assignedPlacements = new HashSet<uint>();
            var assignedMaterials = new HashSet<uint>();
            var assignedTextures = new HashSet<uint>();
            foreach (var instanceDistance in distances)
            {
                var instanceId = instanceDistance.Item2;
                var instance = model.Geometry.Instances[(int)instanceId];

                if (!assignedInstances.Contains(instanceId))
                {
                    // Fixed estimate per instance, counted once per instance id.
                    size += 20;
                    assignedInstances.Add(instanceId);
                }

                var definition = model.Geometry.Definitions[(int) instance.DefinitionId];

                if (!assignedDefinitions.Contains(instance.DefinitionId))
                {
                    // A definition is charged a fixed amount plus its type-specific size the first
                    // time any instance uses it; types without a case add only the fixed amount.
                    size += 29;
                    switch (definition.Type)
                    {
                        case GeometryType.FacetedBrep:
                            var facedBRep = model.Geometry.FacetedBReps[(int)definition.Index];
                            size += SizeOf(facedBRep);
                            break;
                        case GeometryType.FacetedBrepWithTexture:
                            var facedBRepTex = model.Geometry.FacetedBRepsWithTexture[(int)definition.Index];
                            size += SizeOf(facedBRepTex);
                            break;
                        case GeometryType.TriangleMesh:
                            var triangleMesh = model.Geometry.TriangleMeshes[(int)definition.Index];
                            size += SizeOf(triangleMesh);
                            break;
                        case GeometryType.TriangleMeshWithTexture:
                            var triangleMeshTex = model.Geometry.TexturedTriangleMeshes[(int)definition.Index];
                            size += SizeOf(triangleMeshTex);
                            break;
                        case GeometryType.GraphicsContainer:
                            var gc = model.Geometry.GraphicsContainers[(int)definition.Index];
                            size += SizeOf(gc);
                            break;
                        case GeometryType.SweptDiskSolidContainer:
                            var sdsc = model.Geometry.SweptDiskSolidContainers[(int)definition.Index];
                            size += SizeOf(sdsc);
                            break;
                    }
                    assignedDefinitions.Add(instance.DefinitionId);
                }

                if (!assignedLayers.Contains(instance.LayerId))
                {
                    var layer = model.Geometry.Layers[(int)instance.LayerId];
                    // Layer names are charged two bytes per character, once per layer.
                    size += layer.Length*2;
                    assignedLayers.Add(instance.LayerId);
                }

                if (!assignedPlacements.Contains(instance.LocalPlacementId))
                {
                    // Each distinct local placement is charged 48 bytes once.
                    size += 48; // 16*3
                    assignedPlacements.Add(instance.LocalPlacementId);
                }

                if (!assignedMaterials.Contains(instance.SurfaceMaterialId))
                {
                    // Each distinct material is charged a fixed 18 bytes.
                    size += sizeof(uint) + sizeof(uint) + 10;
                    assignedMaterials.Add(instance.SurfaceMaterialId);
                }

                var textureId = model.Geometry.SurfaceMaterials.Materials[(int)instance.SurfaceMaterialId].TextureId;
                // A textured material adds the raw byte length of its texture once per texture id.
                if (textureId < uint.MaxValue && !assignedTextures.Contains(textureId))
                {
                    size += model.Geometry.SurfaceMaterials.RawTextures[(int) textureId].Length;
                    assignedTextures.Add(textureId);
                }

                // Entity cost is charged only while the entity is not yet in the result, so the
                // entity of an instance that later breaks the budget can be charged without being
                // added.
                if (!result.Contains(instance.EntityId))
                {
                    size += 57;
                    var entity = model.Entities.EntityInformations[(int)instance.EntityId];

                    // Add if GuidIdentifier
                    if (entity.Identifier is GuidIdentifier)
                    {
                        size += Guid.Empty.ToByteArray().Length;
                    }
                    // Add if SpatialHashIdentifier
                    if (entity.Identifier is SpatialHashIdentifier)
                    {
                        size += 11*8;
                    }
                    // Add if StringIdentifier
                    var stringIdentifier = entity.Identifier as StringIdentifier;
                    if (stringIdentifier != null)
                    {
                        size += stringIdentifier.StringValue.Length*2; // (wide char strings)
                    }
                }

                // Example: a first instance with a new 156-byte triangle mesh on layer Walls, new
                // placement and material, and a Guid entity costs 20+29+156+10+48+18+57+16 = 354;
                // with a budget of 300 the loop stops here and nothing is returned.
                if (size > maxSizeInBytes)
                    break;

                result.Add(instance.EntityId);
            }
            return result.ToList();
        }

        /// <summary>
        /// Estimates a faceted BRep: a 24-byte header, 12 bytes per vertex, and per outer or inner
        /// wire 2 bytes per index plus 8; 8 vertices and 6 four-index outer wires give 24+96+96 =
        /// 216.
        /// </summary>
        private static int SizeOf(FacetedBRep brep)
        {
            var result = 2 * sizeof(int) + 2*8; // InnerWire/OuterWire: 8*2

            result += brep.Vertices.Count*12; // 3*4 (float)

            foreach (var outerWire in brep.OuterWires)
            {
                result += outerWire.Length * 2 + 8; // (ushort: ) + 2*4
            }
            foreach (var kvp in brep.InnerWires)
            {
                foreach (var innerWire in kvp.Value)
                {
                    result += innerWire.Length * 2 + 8;
                }
            }
            return result;
        }

        /// <summary>
        /// A textured BRep costs the plain BRep estimate plus 8 bytes per texture coordinate.
        /// </summary>
        private static int SizeOf(FacetedBRepWithTexture brep)
        {
            var result = SizeOf(brep.FacetedBRep);
            result += brep.TextureCoordinates.Length*8; // 2*4:2*float
            return result;
        }

        /// <summary>
        /// Estimates a triangle mesh as a 32-byte header plus 12 bytes per position and normal, 4
        /// per vertex and 2 per index; 4 positions, 4 normals, 4 vertices and 6 indices give
        /// 32+48+48+16+12 = 156.
        /// </summary>
        private static int SizeOf(TriangleMesh trimesh)
        {
            var result = 8 + 6 * sizeof (int);
            result += trimesh.Positions.Length * 12; // 3*4:3*float
            result += trimesh.Normals.Length * 12; // 3*4:3*float
            result += trimesh.Vertices.Length * 4; // 4*sint
            result += trimesh.Indices.Length * 2; // 2*ushort
            return result;
        }

        /// <summary>
        /// Same as the plain mesh but with a 40-byte header and 4 more bytes per UV entry.
        /// </summary>
        private static int SizeOf(TexturedTriangleMesh trimesh)
        {
            var result = 8 + 8 * sizeof(int);
            result += trimesh.Positions.Length * 12; // 3*4:3*float
            result += trimesh.Normals.Length * 12; // 3*4:3*float
            result += trimesh.Vertices.Length * 4; // 4*sint
            result += trimesh.Indices.Length * 2; // 2*ushort
            result += trimesh.UVs.Length * 4;
            return result;
        }

        /// <summary>
        /// Estimates a graphics container as 16 bytes plus 24 per segment and 44 per arc; 10
        /// segments and 2 arcs give 16+240+88 = 344.
        /// </summary>
        private static int SizeOf(GraphicsContainer gc)
        {
            var result = 4 * sizeof(int);
            result += gc.Segments.Count * 24;
            result += gc.Arcs.Count * 44;
            return result;
        }

        /// <summary>
        /// Charges 16 bytes plus 40 per solid, then 5 per edge with an extra 24 for a line, 12 per
        /// polyline vertex or 44 for an arc; edges of other types add only the 5.
        /// </summary>
        private static int SizeOf(SweptDiskSolidContainer sdsc)
        {
            var result = 4 * sizeof(int);
            result += sdsc.SweptDiskSolids.Count*40;

            foreach (var solid in sdsc.SweptDiskSolids)
            {
                foreach (var edge in solid.Wire.Edges)
                {
                    result += 5; // 1 + 2*2
                    var line = edge as EdgeLineSegment3;
                    if (line != null)
                    {
                        result += 24; // 2*3*4
                    }
                    var polyLine = edge as EdgePolyLineSegment3;
                    if (polyLine != null)
                    {
                        result += polyLine.Vertices.Count*12; // 3*4
                    }
                    var arc = edge as EdgeArc3;
                    if (arc != null)
                    {
                        result += 44;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the definition's stored bounding box by the instance's local placement combined
        /// with its entity's global placement, giving the box the distance sort measures against.
        /// </summary>
        private static AxisAlignedBox3 GetBoundingBox(IModel model, GeometryInstance instance)
        {
            var definition = model.Geometry.Definitions[(int) instance.DefinitionId];
            var box = definition.BoundingBox;
            var entityPlacement = model.Entities.EntityInformations[(int) instance.EntityId].GlobalPlacement;
            var localPlacement = model.Geometry.LocalPlacements[(int) instance.LocalPlacementId];
            var fullPlacement = entityPlacement.Transform(localPlacement);
            var moved = fullPlacement.Transform(box);
            return moved;
        }
    }
}
