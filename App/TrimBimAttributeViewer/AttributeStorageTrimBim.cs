/*
 * Indexes a loaded TrimBim model's property data and answers attribute queries against it: it
 * reads property sets or single properties for an entity, lists attribute names, collects values
 * together with the entities that carry them, and finds entities whose values pass caller
 * predicates. The constructor builds two lookup tables once, and the class otherwise only reads
 * the model it was given. A property set binding pairs a definition with a positional list of raw
 * values and the entity ids they apply to. Each raw value is either an index into a typed value
 * table on the property sets or, for int and boolean properties, the value itself. Name queries
 * build "Set.Property" strings from the definition's name tables and compare them with the
 * requested name. Value searches filter each typed table with the predicate first, then map the
 * surviving indexes back to bindings and their entities.
 */
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Brimeto.Technology.TrimBim;

namespace TrimBimAttributeViewer
{
    using HierarchyNode = Brimeto.Technology.TrimBim.HierarchyNode; // 008 declares a HierarchyNode in the global namespace
    /// <summary>
    /// Implements IAttributeStorage over one IModel. Both public lookup fields are filled in the
    /// constructor, so every query can rely on them.
    /// </summary>
    public class AttributeStorageTrimBim : IAttributeStorage
    {
        /// <summary>
        /// Maps an entity id to its product information id, with one entry per product binding.
        /// Within this class only its Count is read, to decide whether product attribute names are
        /// offered.
        /// </summary>
        public readonly Dictionary<uint, uint> ProductIdsByEntityIds;
        /// <summary>
        /// Indexed by entity id. Each slot lists the indexes of the property set bindings whose
        /// EntityIds include that entity, in ascending binding order. An entity that no binding
        /// names gets an empty list, not null.
        /// </summary>
        public readonly IList<uint>[] PropertySetBindingsByEntityIds;

        private readonly IModel _model;

        public AttributeStorageTrimBim(IModel model)
        {
            _model = model;

            // The dictionary is pre-sized to the binding count. Add throws ArgumentException if
            // two product bindings name the same entity, so such a model fails here.
            ProductIdsByEntityIds = new Dictionary<uint, uint>(_model.Properties.ProductInformation.Bindings.Count);
            foreach (var productBinding in _model.Properties.ProductInformation.Bindings)
            {
                ProductIdsByEntityIds.Add(productBinding.EntityId, productBinding.ProductInformationId);
            }

            // The array is sized by the number of entity informations, which treats entity ids as
            // 0 to count-1. A binding naming an id outside that range throws
            // IndexOutOfRangeException during construction, and so does a later query with such an
            // id.
            PropertySetBindingsByEntityIds = new IList<uint>[_model.Entities.EntityInformations.Count];
            // Every slot is filled before the binding pass below, so its Add calls never meet a
            // null slot.
            for (int i = 0; i < _model.Entities.EntityInformations.Count; i++)
            {
                PropertySetBindingsByEntityIds[i] = new List<uint>();
            }
            // The binding index is kept as uint to match the list element type. An entity listed
            // twice in one binding receives that index twice, and GetPropertySets would then
            // return that set twice.
            for (uint bindingIndex = 0; bindingIndex < _model.Properties.PropertySets.PropertySetBindings.Count; bindingIndex++)
            {
                foreach (uint entityId in _model.Properties.PropertySets.PropertySetBindings[(int) bindingIndex].EntityIds)
                {
                    PropertySetBindingsByEntityIds[(int) entityId].Add(bindingIndex);
                }
            }
        }

        /// <summary>
        /// Uses the reverse index from the constructor, so only the bindings of this entity are
        /// visited instead of all bindings. It returns a new list, which is empty when the entity
        /// has no property sets.
        /// </summary>
        public IList<IPropertySet> GetPropertySets(uint entityId)
        {
            var propertySets = new List<IPropertySet>();

            foreach (uint psetBindingIndex in PropertySetBindingsByEntityIds[(int) entityId])
            {
                var binding = _model.Properties.PropertySets.PropertySetBindings[(int) psetBindingIndex];
                // Confirms membership against the binding itself before a set is built for it.
                if (binding.EntityIds.Contains(entityId))
                {
                    // A fresh TrimBimPropertySet wrapper is built per binding on each call, from
                    // the definition id and the binding's positional values.
                    var pset = new TrimBimPropertySet(_model, binding.PropertySetDefinitionId, binding.Values);
                    propertySets.Add(pset);
                }
            }

            return propertySets;
        }

        /// <summary>
        /// Returns the first set, in binding order, whose name equals propertySetName exactly and
        /// case-sensitively, or null when none matches.
        /// </summary>
        public IPropertySet GetPropertySet(uint entityId, string propertySetName)
        {
            foreach (uint psetBindingIndex in PropertySetBindingsByEntityIds[(int) entityId])
            {
                var binding = _model.Properties.PropertySets.PropertySetBindings[(int) psetBindingIndex];
                if (binding.EntityIds.Contains(entityId))
                {
                    // Resolves the name through definition id, then the definition's NameId, then
                    // the PropertySetNames table.
                    var name = _model.Properties.PropertySets.PropertySetNames[(int) _model.Properties.PropertySets.PropertySetDefinitions[(int) binding.PropertySetDefinitionId].NameId];
                    if (name == propertySetName)
                    {
                        return new TrimBimPropertySet(_model, binding.PropertySetDefinitionId, binding.Values);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up one property of one entity by "Set.Property", ignoring case. It scans every
        /// binding rather than the reverse index. It returns null when nothing matches or when the
        /// matching property has Unknown type.
        /// </summary>
        public Property GetProperty(uint findEntityId, string fullyQualifiedAttributeName)
        {
            Property property = null;

            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                var definition = propertySets.PropertySetDefinitions[(int) binding.PropertySetDefinitionId];
                var psetName = propertySets.PropertySetNames[(int) definition.NameId];

                // A prefix test on the set name skips most bindings cheaply. The full comparison
                // below decides the match.
                if (!fullyQualifiedAttributeName.StartsWith(psetName, StringComparison.OrdinalIgnoreCase)) continue;

                var propertyDefinitions = definition.Properties;
                var values = binding.Values;
                var entityIds = binding.EntityIds;
                
                // values[i] belongs to definition.Properties[i]. The binding's values are
                // positional against the definition's property list.
                for (int i = 0; i < values.Count; i++)
                {
                    // This entity test does not depend on i, so a binding with no entities, or
                    // without this entity, contributes nothing.
                    if (entityIds.Count < 1 || !entityIds.Contains(findEntityId)) continue;

                    var propertyDefinition = propertyDefinitions[i];
                    var propertyName = propertySets.PropertyNames[(int) propertyDefinition.PropertyNameId];

                    var generatedFullyQualifiedAttributeName = psetName + "." + propertyName;
                    if (!generatedFullyQualifiedAttributeName.Equals(fullyQualifiedAttributeName, StringComparison.OrdinalIgnoreCase)) continue;

                    var indexForValues = values[i];
                    // There is no break. A later matching binding overwrites the result, so when
                    // two sets carry "Dims.Width" for the same entity, the one whose binding comes
                    // last is returned.
                    property = CreateProperty(propertyDefinition.Type, propertyName, propertySets, indexForValues);
                }
            }

            return property;
        }

        /// <summary>
        /// Returns one pair per binding whose set name equals propertySetName exactly. Each pair
        /// holds the binding's entity ids and a wrapper over its values, so a set shared by many
        /// entities appears once per binding.
        /// </summary>
        public IList<Tuple<IList<uint>, IPropertySet>> GetPropertySets(string propertySetName)
        {
            var propertySets = new List<Tuple<IList<uint>, IPropertySet>>();

            foreach (var binding in _model.Properties.PropertySets.PropertySetBindings)
            {
                var name = _model.Properties.PropertySets.PropertySetNames[(int) _model.Properties.PropertySets.PropertySetDefinitions[(int) binding.PropertySetDefinitionId].NameId];
                if (name == propertySetName)
                {
                    var tuple = new Tuple<IList<uint>, IPropertySet>(binding.EntityIds, new TrimBimPropertySet(_model, binding.PropertySetDefinitionId, binding.Values));
                    propertySets.Add(tuple);
                }
            }

            return propertySets;
        }

        /// <summary>
        /// Turns a raw binding value into a typed Property. For measure, angle, string, double and
        /// date types, value is an index into the matching table of propertySets. For IntValue and
        /// BooleanValue it is the payload itself.
        /// </summary>
        Property CreateProperty(PropertyType type, string name, IPropertySets propertySets, uint value)
        {
            switch (type)
            {
                // The stored measure is passed through as read. The ×1,000,000 and ×1,000,000,000
                // scaling that GetAreaMeasure and GetVolumeMeasure apply is not used in this
                // method.
                case PropertyType.LengthMeasure: return
                    new TrimBimPropertyLengthMeasure(name, propertySets.LengthMeasures[(int) value]);
                case PropertyType.AreaMeasure: return
                    new TrimBimPropertyAreaMeasure(name, propertySets.AreaMeasures[(int) value]);
                case PropertyType.VolumeMeasure: return
                    new TrimBimPropertyVolumeMeasure(name, propertySets.VolumeMeasures[(int) value]);
                case PropertyType.MassMeasure: return
                    new TrimBimPropertyMassMeasure(name, propertySets.MassMeasures[(int) value]);
                case PropertyType.AngleValue: return
                    new TrimBimPropertyAngleValue(name, propertySets.AngleMeasures[(int) value]);
                case PropertyType.StringValue: return
                    new TrimBimPropertyStringValue(name, propertySets.StringValues[(int)value]); 
                // No table lookup: a raw value of 42 becomes an int property of 42.
                case PropertyType.IntValue: return
                    new TrimBimPropertyIntValue(name, (int)value);
                case PropertyType.DoubleValue: return
                    new TrimBimPropertyDoubleValue(name, propertySets.DoubleValues[(int)value]); 
                case PropertyType.DateTimeValue: return
                    new TrimBimPropertyDateTimeValue(name, propertySets.DateTimeValues[(int)value]);
                // Callers of this method can therefore receive null instead of a Property.
                case PropertyType.Unknown: return
                    null;
                // Any nonzero raw value is true. For example, 0 gives false and both 1 and 7 give
                // true.
                case PropertyType.BooleanValue: return 
                    new TrimBimPropertyBooleanValue(name, value != 0);
                default:
                    // A PropertyType member not listed above throws here rather than producing a
                    // property.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Collects every binding's value for one "Set.Property" name, paired with that binding's
        /// entity ids. Unlike GetProperty, the name comparison is case-sensitive and no entity
        /// filter is applied. The Property may be null for Unknown type.
        /// </summary>
        public IList<(IList<uint>, Property)> GetProperties(string fullyQualifiedAttributeName)
        {
            var properties = new List<(IList<uint>, Property)>();

            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                var definition = propertySets.PropertySetDefinitions[(int) binding.PropertySetDefinitionId];
                var psetName = propertySets.PropertySetNames[(int) definition.NameId];

                // Here the prefix shortcut is case-sensitive as well, so "dims.Width" finds
                // nothing when the set is named "Dims".
                if (!fullyQualifiedAttributeName.StartsWith(psetName)) continue;

                var propertyDefinitions = definition.Properties;
                var values = binding.Values;
                var entityIds = binding.EntityIds;

                for (int i = 0; i < values.Count; i++)
                {
                    var propertyDefinition = propertyDefinitions[i];
                    var propertyName = propertySets.PropertyNames[(int) propertyDefinition.PropertyNameId];

                    var generatedFullyQualifiedAttributeName = psetName + "." + propertyName;
                    if (generatedFullyQualifiedAttributeName != fullyQualifiedAttributeName) continue;

                    var indexForValues = values[i];
                    // Each binding whose property matches adds one pair, so a definition bound
                    // three times yields three pairs.
                    var tuple = (entityIds, CreateProperty(propertyDefinition.Type, propertyName, propertySets, indexForValues));
                    properties.Add(tuple);
                }
            }

            return properties;
        }

        /// <summary>
        /// Exposes the model's whole property set store, with definitions, bindings, names and
        /// value tables.
        /// </summary>
        public IPropertySets GetAllPropertySetBindings()
        {
            return _model.Properties.PropertySets;
        }

        /// <summary>
        /// Exposes the model's product information, whose Bindings fill ProductIdsByEntityIds.
        /// </summary>
        public IProductInformation GetAllProducts()
        {
            return _model.Properties.ProductInformation;
        }

        /// <summary>
        /// Passes the model's hierarchy nodes through. The alias above picks the TrimBim
        /// HierarchyNode type.
        /// </summary>
        public IReadOnlyList<HierarchyNode> GetHierarchyNodes()
        {
            return _model.Entities.HierarchyNodes;
        }

        /// <summary>
        /// Runs one search per non-null predicate and concatenates the resulting entity ids, in the
        /// order length, area, volume, mass, angle, string, int, double, date and boolean. The
        /// result is a union, not an intersection.
        /// </summary>
        public IList<uint> FindByValue(Func<double, bool> lengthQualifierFunc,
            Func<double, bool> areaQualifierFunc,
            Func<double, bool> volumeQualifierFunc,
            Func<double, bool> massQualifierFunc,
            Func<Angle, bool> angleQualifierFunc,
            Func<string, bool> stringQualifierFunc,
            Func<int, bool> intQualifierFunc,
            Func<double, bool> doubleQualifierFunc,
            Func<DateTime, bool> dateTimeQualifierFunc,
            Func<bool, bool> booleanQualifierFunc)
            {
                // This list is not deduplicated across types: an entity matching both a length and
                // a string predicate appears twice. With every predicate null, the list is empty.
                var matchingEntities = new List<uint>();

                if (lengthQualifierFunc != null)
                    matchingEntities.AddRange(FindByLengthValue(lengthQualifierFunc));

                if (areaQualifierFunc != null)
                    matchingEntities.AddRange(FindByAreaValue(areaQualifierFunc));

                if (volumeQualifierFunc != null)
                    matchingEntities.AddRange(FindByVolumeValue(volumeQualifierFunc));

                if (massQualifierFunc != null)
                    matchingEntities.AddRange(FindByMassValue(massQualifierFunc));

                if (angleQualifierFunc != null)
                    matchingEntities.AddRange(FindByAngleValue(angleQualifierFunc));

                if (stringQualifierFunc != null)
                    matchingEntities.AddRange(FindByStringValue(stringQualifierFunc));

                if (intQualifierFunc != null)
                    matchingEntities.AddRange(FindByIntValue(intQualifierFunc));

                if (doubleQualifierFunc != null)
                    matchingEntities.AddRange(FindByDoubleValue(doubleQualifierFunc));

                if (dateTimeQualifierFunc != null)
                    matchingEntities.AddRange(FindByDateValue(dateTimeQualifierFunc));

                if (booleanQualifierFunc != null)
                    matchingEntities.AddRange(FindByBooleanValue(booleanQualifierFunc));

                return matchingEntities;
            }

            /// <summary>
            /// Lists plain attribute names for selection. Built-in reference object and layer names
            /// come first, then product names when applicable, then every entry of the property
            /// name table without its set name.
            /// </summary>
            public IList<string> FindAttributeNames()
            {
                var attributeNames = new List<string>();
                attributeNames.Add("GUID");
                attributeNames.Add("GUID (MS)");
                attributeNames.Add("GUID (IFC)");
                attributeNames.Add("File Format");
                attributeNames.Add("Common Type");
                attributeNames.Add("Geometric Classification");
                attributeNames.Add("Volume");
                attributeNames.Add("Layer");

                // Product attribute names are offered only when at least one product binding
                // exists.
                if (ProductIdsByEntityIds.Count > 0)
                {
                    attributeNames.Add("Product Name");
                    attributeNames.Add("Product Description");
                    attributeNames.Add("Product Object Type");
                    attributeNames.Add("Owning User");
                    attributeNames.Add("Creation Date");
                    attributeNames.Add("Last Modified Date");
                    attributeNames.Add("Change Action");
                    attributeNames.Add("State");
                    attributeNames.Add("Application");
                }

                // Names come straight from the name table, so two sets sharing a property name
                // contribute that name once per table entry, not once per set.
                foreach (var pname in _model.Properties.PropertySets.PropertyNames)
                {
                    attributeNames.Add(pname);
                }

                return attributeNames;
            }

            /// <summary>
            /// Same layout as FindAttributeNames, but every name is qualified by its set, such as
            /// "ReferenceObject.GUID" or "Ifc2X3Product.State". These qualified strings are the
            /// form the other name-based queries compare against.
            /// </summary>
            public IList<string> FindFullyQualifiedAttributeNames()
            {
                var attributeNames = new List<string>();
                attributeNames.Add("ReferenceObject.GUID");
                attributeNames.Add("ReferenceObject.GUID (MS)");
                attributeNames.Add("ReferenceObject.GUID (IFC)");
                attributeNames.Add("ReferenceObject.File Format");
                attributeNames.Add("ReferenceObject.Common Type");
                attributeNames.Add("ReferenceObject.Geometric Classification");
                attributeNames.Add("ReferenceObject.Volume");
                attributeNames.Add("PresentationLayers.Layer");

                if (ProductIdsByEntityIds.Count > 0)
                {
                    attributeNames.Add("Ifc2X3Product.Product Name");
                    attributeNames.Add("Ifc2X3Product.Product Description");
                    attributeNames.Add("Ifc2X3Product.Product Object Type");
                    attributeNames.Add("Ifc2X3Product.Owning User");
                    attributeNames.Add("Ifc2X3Product.Creation Date");
                    attributeNames.Add("Ifc2X3Product.Last Modified Date");
                    attributeNames.Add("Ifc2X3Product.Change Action");
                    attributeNames.Add("Ifc2X3Product.State");
                    attributeNames.Add("Ifc2X3Product.Application");
                }

                // A HashSet keeps each "Set.Property" string once, even when several definitions
                // share a set name and property names.
                var propertySetPropertyNames = new HashSet<string>();
                var propertySets = _model.Properties.PropertySets;
                foreach (var propertySetDefinition in propertySets.PropertySetDefinitions)
                {
                    var propertySetName = propertySets.PropertySetNames[(int)propertySetDefinition.NameId];
                    foreach (var propertyDefinition in propertySetDefinition.Properties)
                    {
                        var propertyName = propertySets.PropertyNames[(int)propertyDefinition.PropertyNameId];
                        propertySetPropertyNames.Add(propertySetName + "." + propertyName);
                    }
                }
                // The set-derived names are appended after the built-in ones. Their order follows
                // HashSet enumeration, which is not guaranteed to match definition order.
                attributeNames.AddRange(propertySetPropertyNames);


                return attributeNames;
            }

        /// <summary>
        /// FindByType gives, per definition index, the position of the LengthMeasure property named
        /// fullyQualifiedAttributeName. Each binding of such a definition yields one (value, entity
        /// ids) pair. A name with no matching length property returns an empty list.
        /// </summary>
        public IList<Tuple<double, IList<uint>>> FindLengthMeasures(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.LengthMeasure);
            var list = new List<Tuple<double, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                // The dictionary is keyed by definition index, which is what
                // PropertySetDefinitionId holds. i is the property position inside that
                // definition, and so also the position in binding.Values.
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<double, IList<uint>>(GetLengthMeasure(propertySets, binding.Values[i]), binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// Values come from GetAreaMeasure, so they are the stored figure multiplied by 1,000,000.
        /// </summary>
        public IList<Tuple<double, IList<uint>>> FindAreaMeasures(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.AreaMeasure);
            var list = new List<Tuple<double, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<double, IList<uint>>(GetAreaMeasure(propertySets, binding.Values[i]), binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// Values come from GetVolumeMeasure, so they are the stored figure multiplied by
        /// 1,000,000,000.
        /// </summary>
        public IList<Tuple<double, IList<uint>>> FindVolumeMeasures(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.VolumeMeasure);
            var list = new List<Tuple<double, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<double, IList<uint>>(GetVolumeMeasure(propertySets, binding.Values[i]), binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// Mass values are returned exactly as stored, like lengths.
        /// </summary>
        public IList<Tuple<double, IList<uint>>> FindMassMeasures(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.MassMeasure);
            var list = new List<Tuple<double, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<double, IList<uint>>(GetMassMeasure(propertySets, binding.Values[i]), binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// Angles are read from the table directly, with no helper and no scaling.
        /// </summary>
        public IList<Tuple<Angle, IList<uint>>> FindAngles(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.AngleValue);
            var list = new List<Tuple<Angle, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<Angle, IList<uint>>(propertySets.AngleMeasures[(int) binding.Values[i]], binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// The raw value indexes the string table.
        /// </summary>
        public IList<Tuple<string, IList<uint>>> FindStringValues(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.StringValue);
            var list = new List<Tuple<string, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<string, IList<uint>>(propertySets.StringValues[(int) binding.Values[i]], binding.EntityIds));
                }
            }
            return list;
        }

        /// <summary>
        /// The raw binding value is the integer itself, so no table is consulted.
        /// </summary>
        public IList<Tuple<int, IList<uint>>> FindIntValues(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.IntValue);
            var list = new List<Tuple<int, IList<uint>>>();
            foreach (var binding in _model.Properties.PropertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<int, IList<uint>>((int) binding.Values[i], binding.EntityIds));
                }
            }

            return list;
        }

        /// <summary>
        /// The raw value indexes the double table.
        /// </summary>
        public IList<Tuple<double, IList<uint>>> FindDoubleValues(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.DoubleValue);
            var list = new List<Tuple<double, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<double, IList<uint>>(propertySets.DoubleValues[(int) binding.Values[i]],
                        binding.EntityIds));
                }
            }

            return list;
        }

        /// <summary>
        /// The raw value indexes the date/time table.
        /// </summary>
        public IList<Tuple<DateTime, IList<uint>>> FindDateTimeValues(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.DateTimeValue);
            var list = new List<Tuple<DateTime, IList<uint>>>();
            var propertySets = _model.Properties.PropertySets;
            foreach (var binding in propertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<DateTime, IList<uint>>(
                        propertySets.DateTimeValues[(int) binding.Values[i]],
                        binding.EntityIds));
                }
            }

            return list;
        }

        /// <summary>
        /// Like FindIntValues, the raw value is the payload: nonzero maps to true.
        /// </summary>
        public IList<Tuple<bool, IList<uint>>> FindBooleanValues(string fullyQualifiedAttributeName)
        {
            IDictionary<uint, int> definitions = FindByType(fullyQualifiedAttributeName, PropertyType.BooleanValue);
            var list = new List<Tuple<bool, IList<uint>>>();
            foreach (var binding in _model.Properties.PropertySets.PropertySetBindings)
            {
                if (definitions.TryGetValue(binding.PropertySetDefinitionId, out int i))
                {
                    list.Add(new Tuple<bool, IList<uint>>(binding.Values[i] != 0, binding.EntityIds));
                }
            }
            return list;
        }


        /// <summary>
        /// Computes an instance's world placement from two sources. The local placement is looked
        /// up by the instance's LocalPlacementId, and the owning entity's GlobalPlacement is looked
        /// up by its EntityId. The local placement is passed to the global one's Transform. Both
        /// ids are used as list indexes.
        /// </summary>
        static AffineTransform3 GetInstanceGlobalPlacement(IModel model, GeometryInstance instance)
        {
            var objectPlacement = model.Geometry.LocalPlacements[(int)instance.LocalPlacementId];
            var entityPlacement = model.Entities.EntityInformations[(int)instance.EntityId].GlobalPlacement;
            return entityPlacement.Transform(objectPlacement);
        }

        /// <summary>
        /// Returns the length exactly as stored. FindLengthMeasures and FindMatchingLengthValues
        /// share this helper.
        /// </summary>
        static double GetLengthMeasure(IPropertySets propertySets, uint lengthValueIndex)
        {
            return propertySets.LengthMeasures[(int)lengthValueIndex];
        }

        static double GetAreaMeasure(IPropertySets propertySets, uint lengthValueIndex)
        {
            // For example, a stored 2.5 becomes 2,500,000.
            return propertySets.AreaMeasures[(int)lengthValueIndex] * 1000 * 1000; // m -> mm^2
        }

        static double GetVolumeMeasure(IPropertySets propertySets, uint lengthValueIndex)
        {
            // For example, a stored 0.002 becomes 2,000,000.
            return propertySets.VolumeMeasures[(int)lengthValueIndex] * 1000 * 1000 * 1000; // m -> mm^3
        }

        static double GetMassMeasure(IPropertySets propertySets, uint lengthValueIndex)
        {
            return propertySets.MassMeasures[(int)lengthValueIndex];
        }

        /// <summary>
        /// Builds a map from definition index to the position of the property whose type is type
        /// and whose "Set.Property" name equals fullyQualifiedAttributeName, case-sensitively.
        /// Definitions without such a property are absent from the map.
        /// </summary>
        IDictionary<uint, int> FindByType(string fullyQualifiedAttributeName, PropertyType type) // <PropertySetDefinitionId, Index>
        {
            var foundDefinitions = new Dictionary<uint, int>();
            var propertySets = _model.Properties.PropertySets;
            for (uint psDefinitionIndex = 0; psDefinitionIndex < propertySets.PropertySetDefinitions.Count; psDefinitionIndex++)
            {
                var psDefinition = propertySets.PropertySetDefinitions[(int)psDefinitionIndex];
                var setName = propertySets.PropertySetNames[(int)psDefinition.NameId];
                // Most definitions fail this check, so the per-property string building below is
                // skipped for them.
                if (!fullyQualifiedAttributeName.StartsWith(setName)) continue; // quick path

                for (int pDefinitionIndex = 0; pDefinitionIndex < psDefinition.Properties.Count; pDefinitionIndex++)
                {
                    var pDefinition = psDefinition.Properties[pDefinitionIndex];
                    if (pDefinition.Type == type && setName + '.' + propertySets.PropertyNames[(int)pDefinition.PropertyNameId] == fullyQualifiedAttributeName)
                    {
                        // If one definition held two properties with the same type and qualified
                        // name, the second Add would reuse the key and throw ArgumentException.
                        foundDefinitions.Add(psDefinitionIndex, pDefinitionIndex);
                    }
                }
            }
            return foundDefinitions;
        }

        /// <summary>
        /// Value search in two steps. First, the length table indexes whose values pass the
        /// predicate are found, calling the predicate once per table entry. Then
        /// GetMatchingEntities keeps bindings whose length-typed property points at one of those
        /// indexes.
        /// </summary>
        ICollection<uint> FindByLengthValue(Func<double, bool> lengthQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.LengthMeasure);
            HashSet<uint> matchingValues = FindMatchingLengthValues(lengthQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search as length. The predicate sees areas after the ×1,000,000 scaling.
        /// </summary>
        ICollection<uint> FindByAreaValue(Func<double, bool> areaQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.AreaMeasure);
            HashSet<uint> matchingValues = FindMatchingAreaValues(areaQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search. The predicate sees volumes after the ×1,000,000,000 scaling.
        /// </summary>
        ICollection<uint> FindByVolumeValue(Func<double, bool> volumeQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.VolumeMeasure);
            HashSet<uint> matchingValues = FindMatchingVolumeValues(volumeQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search over the mass table, without scaling.
        /// </summary>
        ICollection<uint> FindByMassValue(Func<double, bool> massQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.MassMeasure);
            HashSet<uint> matchingValues = FindMatchingMassValues(massQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search over the angle table.
        /// </summary>
        ICollection<uint> FindByAngleValue(Func<Angle, bool> angleQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.AngleValue);
            HashSet<uint> matchingValues = FindMatchingAngleValues(angleQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search over the string table. The predicate runs once per distinct table
        /// entry, not once per binding.
        /// </summary>
        ICollection<uint> FindByStringValue(Func<string, bool> stringQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.StringValue);
            HashSet<uint> matchingValues = FindMatchingStringValues(stringQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Int values live in the bindings themselves, so there is no table to prefilter. The
        /// predicate is applied per binding to each int-typed property instead.
        /// </summary>
        ICollection<uint> FindByIntValue(Func<int, bool> intQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.IntValue);
            HashSet<uint> matchingEntities = new HashSet<uint>();
            var propertySets = _model.Properties.PropertySets;
            for (uint pSetBindingIndex = 0; pSetBindingIndex < propertySets.PropertySetBindings.Count; pSetBindingIndex++)
            {
                var pSetBinding = propertySets.PropertySetBindings[(int)pSetBindingIndex];
                if (!matchingDefinitions.TryGetValue(pSetBinding.PropertySetDefinitionId, out var matchingIndexes)) continue;

                var values = pSetBinding.Values;
                foreach (var matchingIndex in matchingIndexes)
                {
                    var rawValue = values[(int)matchingIndex];
                    // The uint raw value is cast to int before it reaches the predicate.
                    if (!intQualifierFunc((int)rawValue)) continue; // unmatching value

                    foreach (var entityId in pSetBinding.EntityIds)
                    {
                        matchingEntities.Add(entityId);
                    }

                    // One passing property is enough to add every entity of the binding. The other
                    // int properties of that binding are not evaluated.
                    break;
                }
            }
            return matchingEntities;
        }

        /// <summary>
        /// Same two-step search over the double table.
        /// </summary>
        ICollection<uint> FindByDoubleValue(Func<double, bool> doubleQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.DoubleValue);
            HashSet<uint> matchingValues = FindMatchingDoubleValues(doubleQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Same two-step search over the date/time table.
        /// </summary>
        ICollection<uint> FindByDateValue(Func<DateTime, bool> dateTimeQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.DateTimeValue);
            HashSet<uint> matchingValues = FindMatchingDateValues(dateTimeQualifierFunc);

            return GetMatchingEntities(matchingDefinitions, matchingValues);
        }

        /// <summary>
        /// Mirrors FindByIntValue. The predicate receives rawValue != 0 for each boolean-typed
        /// property of each matching binding.
        /// </summary>
        ICollection<uint> FindByBooleanValue(Func<bool, bool> booleanQualifierFunc)
        {
            IDictionary<uint, IList<uint>> matchingDefinitions = FindMatchingDefinitions(PropertyType.BooleanValue);
            HashSet<uint> matchingEntities = new HashSet<uint>();
            var propertySets = _model.Properties.PropertySets;
            for (uint pSetBindingIndex = 0; pSetBindingIndex < propertySets.PropertySetBindings.Count; pSetBindingIndex++)
            {
                var pSetBinding = propertySets.PropertySetBindings[(int)pSetBindingIndex];
                if (!matchingDefinitions.TryGetValue(pSetBinding.PropertySetDefinitionId, out var matchingIndexes)) continue;

                var values = pSetBinding.Values;
                foreach (var matchingIndex in matchingIndexes)
                {
                    var rawValue = values[(int)matchingIndex];
                    if (!booleanQualifierFunc(rawValue != 0)) continue; // unmatching value

                    foreach (var entityId in pSetBinding.EntityIds)
                    {
                        matchingEntities.Add(entityId);
                    }

                    // The first passing boolean property settles the binding, as in the int
                    // search.
                    break;
                }
            }
            return matchingEntities;
        }

        /// <summary>
        /// Maps each definition index to the positions of all its properties of propertyType, in
        /// ascending order. For example, a definition whose properties are typed length, string,
        /// length maps to [0, 2] for LengthMeasure. Definitions with no such property get no entry.
        /// </summary>
        IDictionary<uint, IList<uint>> FindMatchingDefinitions(PropertyType propertyType)
        {
            var propertySets = _model.Properties.PropertySets;
            IDictionary<uint, IList<uint>> matchingDefinitions = new Dictionary<uint, IList<uint>>();
            for (uint pSetDefinitionIndex = 0; pSetDefinitionIndex < propertySets.PropertySetDefinitions.Count; pSetDefinitionIndex++)
            {
                // The flag records whether this definition already has a list, so the first hit
                // creates it and later hits append to it.
                var anyFound = false;
                var propertyDefinitions = propertySets.PropertySetDefinitions[(int)pSetDefinitionIndex].Properties;
                for (uint pDefinitionIndex = 0; pDefinitionIndex < propertyDefinitions.Count; pDefinitionIndex++)
                {
                    if (propertyDefinitions[(int)pDefinitionIndex].Type == propertyType)
                    {
                        if (anyFound)
                        {
                            matchingDefinitions[pSetDefinitionIndex].Add(pDefinitionIndex);
                        }
                        else
                        {
                            matchingDefinitions[pSetDefinitionIndex] = new List<uint>()
                            {
                                pDefinitionIndex,
                            };
                            anyFound = true;
                        }
                    }
                }
            }
            return matchingDefinitions;
        }

        /// <summary>
        /// Returns every entity of every binding in which at least one candidate position holds a
        /// value index found in matchingValues. For example, with candidates [0, 2], binding values
        /// [7, 5, 9] and matching indexes {9}, position 0 fails, position 2 passes, and all the
        /// binding's entities are added. The HashSet removes entities reached through several
        /// bindings.
        /// </summary>
        HashSet<uint> GetMatchingEntities(IDictionary<uint, IList<uint>> matchingDefinitions, HashSet<uint> matchingValues)
        {
            var matchingEntities = new HashSet<uint>();
            var propertySets = _model.Properties.PropertySets;
            for (uint pSetBindingIndex = 0; pSetBindingIndex < propertySets.PropertySetBindings.Count; pSetBindingIndex++)
            {
                var pSetBinding = propertySets.PropertySetBindings[(int)pSetBindingIndex];
                if (!matchingDefinitions.TryGetValue(pSetBinding.PropertySetDefinitionId, out var matchingIndexes)) continue;

                var values = pSetBinding.Values;
                foreach (var matchingIndex in matchingIndexes)
                {
                    var valueIndex = values[(int)matchingIndex];
                    // The raw value is compared as a table index. This is valid because
                    // matchingDefinitions and matchingValues were built for the same property
                    // type.
                    if (!matchingValues.Contains(valueIndex)) continue; // unmatching value

                    foreach (var entityId in pSetBinding.EntityIds)
                    {
                        matchingEntities.Add(entityId);
                    }

                    // One match decides the binding, so the remaining candidate positions are
                    // skipped.
                    break;
                }
            }
            return matchingEntities;
        }

        /// <summary>
        /// Collects the indexes of length table entries whose value passes the predicate. An empty
        /// table or a predicate that never passes gives an empty set, and no entity then matches.
        /// </summary>
        HashSet<uint> FindMatchingLengthValues(Func<double, bool> lengthQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.LengthMeasures.Count; lengthIndex++)
            {
                if (lengthQualifierFunc(GetLengthMeasure(propertySets, lengthIndex)))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// The predicate sees the scaled area from GetAreaMeasure, so a stored 0.5 is tested as
        /// 500,000.
        /// </summary>
        HashSet<uint> FindMatchingAreaValues(Func<double, bool> areaQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.AreaMeasures.Count; lengthIndex++)
            {
                if (areaQualifierFunc(GetAreaMeasure(propertySets, lengthIndex)))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// The predicate sees the scaled volume from GetVolumeMeasure, so a stored 0.001 is tested
        /// as 1,000,000.
        /// </summary>
        HashSet<uint> FindMatchingVolumeValues(Func<double, bool> volumeQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.VolumeMeasures.Count; lengthIndex++)
            {
                if (volumeQualifierFunc(GetVolumeMeasure(propertySets, lengthIndex)))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// Mass entries are tested unscaled, through GetMassMeasure.
        /// </summary>
        HashSet<uint> FindMatchingMassValues(Func<double, bool> massQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.MassMeasures.Count; lengthIndex++)
            {
                if (massQualifierFunc(GetMassMeasure(propertySets, lengthIndex)))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// Angle entries are passed to the predicate exactly as stored.
        /// </summary>
        HashSet<uint> FindMatchingAngleValues(Func<Angle, bool> angleQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.AngleMeasures.Count; lengthIndex++)
            {
                if (angleQualifierFunc(propertySets.AngleMeasures[(int)lengthIndex]))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// Each string table entry is tested once. Equal strings stored at different indexes are
        /// each tested and added separately.
        /// </summary>
        HashSet<uint> FindMatchingStringValues(Func<string, bool> stringQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.StringValues.Count; lengthIndex++)
            {
                if (stringQualifierFunc(propertySets.StringValues[(int)lengthIndex]))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// Double table entries are tested as stored.
        /// </summary>
        HashSet<uint> FindMatchingDoubleValues(Func<double, bool> doubleQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.DoubleValues.Count; lengthIndex++)
            {
                if (doubleQualifierFunc(propertySets.DoubleValues[(int)lengthIndex]))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }

        /// <summary>
        /// Date/time table entries are tested as stored. Matching indexes are then mapped back to
        /// bindings by GetMatchingEntities.
        /// </summary>
        HashSet<uint> FindMatchingDateValues(Func<DateTime, bool> dateTimeQualifierFunc)
        {
            var propertySets = _model.Properties.PropertySets;
            var matchingValues = new HashSet<uint>();
            for (uint lengthIndex = 0; lengthIndex < propertySets.DateTimeValues.Count; lengthIndex++)
            {
                if (dateTimeQualifierFunc(propertySets.DateTimeValues[(int)lengthIndex]))
                {
                    matchingValues.Add(lengthIndex);
                }
            }
            return matchingValues;
        }
    }
}
