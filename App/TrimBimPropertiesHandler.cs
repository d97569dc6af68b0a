/*
 * Indexes the property sets, products and hierarchy of a loaded TrimBimModel. Callers can then
 * list qualified property names, read one property's value for every entity, name entities and
 * walk the parent-child tree. The constructor reads the model's AttributeStorage once and builds
 * the sorted qualified property list and the map from property set definition to binding indices;
 * value queries then walk those bindings. BuildHierarchy builds the hierarchy maps lazily on the
 * first GenerateDefaultHierarchy or RecursivelyGatherChildren call, and both share them. The
 * flattened descendant map is cached after its first build.
 */
using System;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Brimeto.Technology.TrimBim;
using TrimBimAttributeViewer;
using UnityEngine;

public class TrimBimPropertiesHandler : IBimPropertiesHandler, IBimPropertiesHandlerCommon
{
    private readonly AttributeStorageTrimBim _attributeStorage;
    private readonly IPropertySets _propertySets;
    private readonly IProductInformation _productInformation;
    private readonly IReadOnlyList<Brimeto.Technology.TrimBim.HierarchyNode> _hierarchyNodes;
    private readonly IList<PropertySetDefinition> _propertySetDefinitions;
    private readonly IList<PropertySetBinding> _propertySetBindings;

    private readonly int[] _allEntityIds;
    private readonly List<TrimBimQualifiedProperty> _qualifiedProperties;
    /// <summary>
    /// Maps each property set definition id to the indices of its bindings in _propertySetBindings,
    /// in binding order.
    /// </summary>
    private readonly Dictionary<int, List<int>> _propertySetDefinitionBindings;

    /// <summary>
    /// Filled by BuildHierarchy: each accepted parent maps to its child ids, and each accepted
    /// child also has a key, with null when it has no children of its own.
    /// </summary>
    private Dictionary<int, List<int>> _parentIdToChildIds;
    /// <summary>
    /// Maps each child id to its single accepted parent; used for cycle checks and to tell root
    /// candidates from inner nodes.
    /// </summary>
    private Dictionary<int, int> _childIdToParentId;
    /// <summary>
    /// Cache from GetEntityIdToChildren: each parent id maps to all its descendant ids, not only
    /// its direct children.
    /// </summary>
    private IReadOnlyDictionary<int, List<int>> _entityIdToChildren;
    /// <summary>
    /// -1 means no root was found, which sends GenerateDefaultHierarchy to the flat product list.
    /// </summary>
    private int _rootChildEntityId = -1;

    public TrimBimPropertiesHandler(TrimBimModel trimBimModel)
    {
        _attributeStorage = trimBimModel.AttributeStorage;

        _propertySets = _attributeStorage.GetAllPropertySetBindings();
        _productInformation = _attributeStorage.GetAllProducts();
        _hierarchyNodes = _attributeStorage.GetHierarchyNodes();
        _propertySetDefinitions = _propertySets.PropertySetDefinitions;
        _propertySetBindings = _propertySets.PropertySetBindings;

        // Entity ids are taken to be 0 to n-1, where n is the length of
        // PropertySetBindingsByEntityIds; a length of 4 gives [0, 1, 2, 3].
        _allEntityIds = new int[_attributeStorage.PropertySetBindingsByEntityIds.Length];
        for (var i = 0; i < _allEntityIds.Length; i++)
        {
            _allEntityIds[i] = i;
        }

        _qualifiedProperties = new List<TrimBimQualifiedProperty>();
        _propertySetDefinitionBindings = new Dictionary<int, List<int>>();

        // For each definition id, keeps one running total per value position: the sum of entity
        // counts over all bindings of that definition.
        Dictionary<int, List<int>> propertySetDefinitionIdToOffsetIndices = new Dictionary<int, List<int>>();
        for (var bindingIndex = 0; bindingIndex < _propertySetBindings.Count; bindingIndex++)
        {
            var propertySetBinding = _propertySetBindings[bindingIndex];
            var propertySetDefinitionId = (int)propertySetBinding.PropertySetDefinitionId;

            if (!_propertySetDefinitionBindings.TryGetValue(propertySetDefinitionId, out var propertySetBindings))
            {
                propertySetBindings = new List<int>();
                _propertySetDefinitionBindings.Add(propertySetDefinitionId, propertySetBindings);
            }

            // bindingIndex goes from 0 to n.
            // We key the propertySetDefinitionId to the bindings index.
            propertySetBindings.Add(bindingIndex);

            if (!propertySetDefinitionIdToOffsetIndices.TryGetValue(propertySetDefinitionId, out var offsetArray))
            {
                offsetArray = new List<int>(propertySetBinding.Values.Count);
                propertySetDefinitionIdToOffsetIndices.Add(propertySetDefinitionId, offsetArray);
            }

            // Each value position of this binding gets the binding's entity count added; e.g. two
            // bindings of definition 5 with three values and 2 and 4 entities give offsets [6, 6,
            // 6].
            var addition = (int) propertySetBinding.EntityIds.Count;
            for (int i = 0; i < propertySetBinding.Values.Count; i++)
            {
                // Guaranteed to always be about the same size with nothing out of order, no random indices, etc.
                // Each value directly corresponds directly with the qualified names.
                if (i < offsetArray.Count)
                {
                    offsetArray[i] += addition;
                }
                else
                {
                    offsetArray.Add(addition);
                }
            }
        }

        // Compile up the qualified names and offsets as a flat, ready-to-use array inside of _qualifiedProperties.
        for (var propertySetDefinitionIndex = 0; propertySetDefinitionIndex < _propertySetDefinitions.Count; propertySetDefinitionIndex++)
        {
            var propertySetDefinition = _propertySetDefinitions[propertySetDefinitionIndex];
            // NameId and PropertyNameId index the shared name tables, so each entry is named with
            // the set name, a dot, then the property name.
            var psIndex = (int)propertySetDefinition.NameId;
            var psName = _propertySets.PropertySetNames[psIndex];

            IList<SinglePropertyDefinition> propertyDefinitions = propertySetDefinition.Properties;
            for (var propertyIndex = 0; propertyIndex < propertyDefinitions.Count; propertyIndex++)
            {
                var propertyDefinition = propertyDefinitions[propertyIndex];
                var propertyIndexInPropertyNames = (int)propertyDefinition.PropertyNameId;
                var propertyName = _propertySets.PropertyNames[propertyIndexInPropertyNames];

                var offset = propertySetDefinitionIdToOffsetIndices.TryGetValue(propertySetDefinitionIndex, out var offsets) && propertyIndex < offsets.Count ? offsets[propertyIndex] : 0;
                _qualifiedProperties.Add(new TrimBimQualifiedProperty(propertySetDefinitionIndex, propertyIndex, offset, psName + "." + propertyName));
            }
        }

        // Sorted with string.CompareTo, which is culture-aware, while name lookups use an ordinal
        // FindIndex, a linear scan over the whole list.
        _qualifiedProperties.Sort((x, y) => x.Name.CompareTo(y.Name));
    }

    public IQualifiedProperty[] GetQualifiedProperties()
    {
        // Builds a fresh array on each call, upcast element by element.
        return _qualifiedProperties.ConvertAllToArray<TrimBimQualifiedProperty, IQualifiedProperty>(qp => qp);
    }

    public int[] GetAllEntityIds()
    {
        // Returns the stored array itself, so a caller that writes to it changes it for every
        // later caller.
        return _allEntityIds;
    }

    public string GetEntityName(int entityId)
    {
        // Goes from entity id to product id, then from product to name id, then from name id to
        // string; an entity with no product gets the fixed text No Name.
        if (_attributeStorage.ProductIdsByEntityIds.TryGetValue((uint)entityId, out var productId))
        {
            return _productInformation.Names[(int)_productInformation.Products[(int)productId].NameId];
        }

        return "No Name";
    }

    public EntityAttributeValue[] GetAttributeValuesByQualifiedPropertyName(string qualifiedPropertyName)
    {
        var index = _qualifiedProperties.FindIndex(qp => qp.Name.Equals(qualifiedPropertyName, StringComparison.Ordinal));
        if (index < 0)
        {
            // Null, not an empty array, signals an unknown name; a known property with no bound
            // values gives an empty array.
            return null;
        }

        var trimBimQualifiedProperty = _qualifiedProperties[index];
        return GetAttributeValuesByQualifiedProperty(trimBimQualifiedProperty);
    }

    public EntityAttributeValue[] GetAttributeValuesByQualifiedProperty(IQualifiedProperty qualifiedProperty)
    {
        // Only this handler's own qualified property type carries the set and property indices, so
        // any other implementation yields null.
        if (qualifiedProperty is not TrimBimQualifiedProperty trimBimQualifiedProperty)
        {
            return null;
        }
        return GetAttributeValuesByQualifiedProperty(trimBimQualifiedProperty);
    }
    
    private EntityAttributeValue[] GetAttributeValuesByQualifiedProperty(TrimBimQualifiedProperty trimBimQualifiedProperty)
    {
        List<EntityAttributeValue> output = new List<EntityAttributeValue>();
        var propertySetDefinitionIndex = trimBimQualifiedProperty.PropertySetIndex;
        var propertyDefinitionIndex = trimBimQualifiedProperty.PropertyIndex;

        SinglePropertyDefinition singlePropertyDefinition = _propertySetDefinitions[propertySetDefinitionIndex].Properties[propertyDefinitionIndex];

        List<int> propertySetBindingIndices = _propertySetDefinitionBindings[propertySetDefinitionIndex];
        // Each binding of the property's set holds one value per property position and applies it
        // to all its entities; e.g. a binding with entities 10 and 11 whose reference at this
        // position resolves to 2.5 yields two entries, both 2.5.
        for (int i = 0; i < propertySetBindingIndices.Count; i++)
        {
            PropertySetBinding binding = _propertySetBindings[propertySetBindingIndices[i]];
            var propertyValueReferences = binding.Values;
            
            // A binding with fewer values than the property's position adds nothing and raises no
            // error.
            if (propertyDefinitionIndex < propertyValueReferences.Count)
            {
                int propertyValueReference = (int) propertyValueReferences[propertyDefinitionIndex];
                var propertyValue = GetPropertyValue(singlePropertyDefinition, propertyValueReference);

                for (int entityIdIndex = 0; entityIdIndex < binding.EntityIds.Count; entityIdIndex++)
                {
                    var entityId = (int) binding.EntityIds[entityIdIndex];
                    output.Add(new EntityAttributeValue(entityId, propertyValue));
                }
            }
        }
        
        return output.ToArray();
    }

    public EntityAttributeValue[] GetAttributeValuesByQualifiedPropertyNameWithValueTest(string qualifiedPropertyName, Func<string, bool> valueTestFunc)
    {
        var index = _qualifiedProperties.FindIndex(qp => qp.Name.Equals(qualifiedPropertyName, StringComparison.Ordinal));
        if (index < 0)
        {
            return null;
        }

        var trimBimQualifiedProperty = _qualifiedProperties[index];
        List<EntityAttributeValue> output = new List<EntityAttributeValue>();
        var propertySetDefinitionIndex = trimBimQualifiedProperty.PropertySetIndex;
        var propertyDefinitionIndex = trimBimQualifiedProperty.PropertyIndex;

        SinglePropertyDefinition singlePropertyDefinition = _propertySetDefinitions[propertySetDefinitionIndex].Properties[propertyDefinitionIndex];

        List<int> propertySetBindingIndices = _propertySetDefinitionBindings[propertySetDefinitionIndex];
        for (int i = 0; i < propertySetBindingIndices.Count; i++)
        {
            PropertySetBinding binding = _propertySetBindings[propertySetBindingIndices[i]];
            var propertyValueReferences = binding.Values;

            if (propertyDefinitionIndex < propertyValueReferences.Count)
            {
                int propertyValueReference = (int)propertyValueReferences[propertyDefinitionIndex];
                var propertyValue = GetPropertyValue(singlePropertyDefinition, propertyValueReference);
                // The test runs once per binding, so all entities of one binding pass or fail
                // together.
                if (valueTestFunc(propertyValue))
                {
                    for (int entityIdIndex = 0; entityIdIndex < binding.EntityIds.Count; entityIdIndex++)
                    {
                        var entityId = (int)binding.EntityIds[entityIdIndex];
                        output.Add(new EntityAttributeValue(entityId, propertyValue));
                    }
                }
            }
        }

        return output.ToArray();
    }

    public void GenerateDefaultHierarchy(HierarchyParentNode rootItem)
    {
        // Attempt to build hierarchy nodes if they haven't been built already.
        if (_hierarchyNodes != null)
        {
            BuildHierarchy();
        }

        // The tree is used only when BuildHierarchy found a root; with no hierarchy data or no
        // root, each product binding becomes a flat child of rootItem instead.
        if (_rootChildEntityId != -1 && _parentIdToChildIds != null && _childIdToParentId != null)
        {
            Dictionary<int, HierarchyNode> entityIdNodeMap = new Dictionary<int, HierarchyNode>();
            // The root entity becomes the single top node under rootItem; other top-level parents
            // are not walked from here, and their products are added later as loose nodes.
            HierarchyParentNode rootChildNode = new HierarchyParentNode(rootItem) { entityId = _rootChildEntityId };
            rootItem.Children.Add(rootChildNode);
            entityIdNodeMap.Add(_rootChildEntityId, rootChildNode);

            BuildChildrenForParent(rootChildNode, _rootChildEntityId, entityIdNodeMap);
            // Names are applied after the whole tree exists, since nodes are created with ids
            // only.
            ApplyProductNamesToNodes(rootItem, entityIdNodeMap);
        }
        else
        {
            // Create one node per product
            for (int i = 0; i < _productInformation.Bindings.Count; i++)
            {
                ProductBinding productBinding = _productInformation.Bindings[i];
                var entityId = (int)productBinding.EntityId;
                Product product = _productInformation.Products[(int)productBinding.ProductInformationId];
                var name = _productInformation.Names[(int)product.NameId];
                rootItem.Children.Add(new HierarchyNode(rootItem) { entityId = entityId, name = name });
            }
        }
    }

    private void BuildHierarchy()
    {
        // Builds only once; later calls return at once, so GenerateDefaultHierarchy and
        // GetEntityIdToChildren share one result.
        if (_parentIdToChildIds != null)
        {
            return;
        }

        _parentIdToChildIds = new Dictionary<int, List<int>>();
        _childIdToParentId = new Dictionary<int, int>();

        // A node pair is kept only if it is not a self-link, the child has no parent yet, and the
        // child is not already an ancestor of the parent, so each child ends up with one parent
        // and no cycle; with pairs 1→2, 2→3, 3→1, the third is dropped because 1 is above 3.
        for (int i = 0; i < _hierarchyNodes.Count; i++)
        {
            var parentId = (int)_hierarchyNodes[i].ParentId;
            var childId = (int)_hierarchyNodes[i].ChildId;

            if (parentId == childId)
            {
                // Disallow self-referencing nodes.
                continue;
            }
            if (_childIdToParentId.ContainsKey(childId))
            {
                // Disallow children that already have a parent.
                continue;
            }
            if (IsChildInParentHierarchy(childId, parentId))
            {
                // Disallow children that are already in the parent hierarchy.
                continue;
            }

            _parentIdToChildIds.TryGetValue(parentId, out var children);
            children ??= new List<int>();
            children.Add(childId);
            _parentIdToChildIds[parentId] = children;
            // A leaf gets a null entry so it exists as a key, because BuildChild skips ids that
            // are not keys.
            if (!_parentIdToChildIds.ContainsKey(childId))
                _parentIdToChildIds[childId] = null;
            _childIdToParentId[childId] = parentId;
        }

        FindRootItem();
    }

    /// <summary>
    /// Walks up from parent through _childIdToParentId, one recursion per ancestor, and reports
    /// whether child appears on the way, parent itself included.
    /// </summary>
    private bool IsChildInParentHierarchy(int child, int parent)
    {
        if (child == parent)
        {
            return true;
        }
        if (!_childIdToParentId.TryGetValue(parent, out parent))
        {
            return false;
        }
        return IsChildInParentHierarchy(child, parent);
    }

    private void FindRootItem()
    {
        _rootChildEntityId = -1;
        // Picks the first key the enumeration yields that has no parent and at least one child;
        // any further keys that qualify are ignored.
        foreach (var kvp in _parentIdToChildIds)
        {
            var entityId = kvp.Key;
            var children = kvp.Value;
            // Don't give a root item with no children.
            if (_childIdToParentId.ContainsKey(entityId) || children.IsNullOrEmpty())
            {
                continue;
            }
            _rootChildEntityId = entityId;
            return;
        }
    }

    private void BuildChildrenForParent(HierarchyParentNode parent, int parentId, Dictionary<int, HierarchyNode> entityIdNodeMap)
    {
        if (!_parentIdToChildIds.TryGetValue(parentId, out var children) || children.IsNullOrEmpty())
        {
            return;
        }

        for (int i = 0; i < children.Count; i++)
        {
            var childId = children[i];
            BuildChild(parent, entityIdNodeMap, childId);
        }
    }

    /// <summary>
    /// Builds the child's whole subtree before the duplicate check, so a duplicate's subtree is
    /// built and then dropped.
    /// </summary>
    private void BuildChild(HierarchyParentNode parent, Dictionary<int, HierarchyNode> entityIdNodeMap, int childId)
    {
        if (!_parentIdToChildIds.TryGetValue(childId, out var childChildren))
        {
            return;
        }

        HierarchyNode node;
        // An id with no children becomes a plain node; an id with children becomes a parent node
        // and recurses.
        if (childChildren.IsNullOrEmpty())
        {
            node = new HierarchyNode(parent) {entityId = childId};
        }
        else
        {
            HierarchyParentNode childNode = new HierarchyParentNode(parent) { entityId = childId };
            node = childNode;
            BuildChildrenForParent(childNode, childId, entityIdNodeMap);
        }

        // Skip duplicates, keeping the first instance.
        if (!entityIdNodeMap.TryGetValue(childId, out _))
        {
            entityIdNodeMap.Add(childId, node);
            parent.Children.Add(node);
        }
    }

    private void ApplyProductNamesToNodes(HierarchyParentNode rootItem, Dictionary<int, HierarchyNode> entityIdNodeMap)
    {
        // Create one node per product, and any lost products without a parent.
        for (int i = 0; i < _productInformation.Bindings.Count; i++)
        {
            ProductBinding productBinding = _productInformation.Bindings[i];
            var entityId = (int) productBinding.EntityId;
            Product product = _productInformation.Products[(int)productBinding.ProductInformationId];
            var name = _productInformation.Names[(int) product.NameId];
            // A product whose entity is in the tree only names that node; the rest become named
            // flat children of rootItem, so each product binding shows up somewhere.
            if (entityIdNodeMap.TryGetValue(entityId, out var node))
            {
                node.name = name;
            }
            else
            {
                // Still keep lost products.
                rootItem.Children.Add(new HierarchyNode(rootItem) { entityId = entityId, name = name });
            }
        }
    }
    
    private string GetPropertyValue(SinglePropertyDefinition singlePropertyDefinition, int value)
    {
        // The value reference indexes a typed table chosen by the property's type; numbers and
        // dates use ToString with the current culture.
        var type = singlePropertyDefinition.Type;
        switch (type)
        {
            case PropertyType.LengthMeasure:
                return _propertySets.LengthMeasures[value].ToString();
            case PropertyType.AreaMeasure:
                return _propertySets.AreaMeasures[value].ToString();
            case PropertyType.VolumeMeasure:
                return _propertySets.VolumeMeasures[value].ToString();
            case PropertyType.MassMeasure:
                return _propertySets.MassMeasures[value].ToString();
            case PropertyType.AngleValue:
                return _propertySets.AngleMeasures[value].ToString();
            case PropertyType.StringValue:
                return _propertySets.StringValues[value];
            case PropertyType.IntValue:
                // For integers the reference itself is the value, with no table lookup.
                return value.ToString();
            case PropertyType.DoubleValue:
                return _propertySets.DoubleValues[value].ToString();
            case PropertyType.DateTimeValue:
                return _propertySets.DateTimeValues[value].ToString();
            case PropertyType.Unknown:
                // Unknown yields null, while a type outside the listed cases throws.
                return null;
            case PropertyType.BooleanValue:
                // Boolean is stored as 1,0
                return (value != 0).ToString();
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void RecursivelyGatherChildren(HashSet<int> parentEntityIds, HashSet<int> recursiveEntityIds)
    {
        // The map holds every descendant of a parent, so one lookup per parent gives its whole
        // subtree.
        var hierarchy = GetEntityIdToChildren();
        if (hierarchy.IsNullOrEmpty())
        {
            // With no hierarchy, the given ids are copied as they are.
            recursiveEntityIds.UnionWith(parentEntityIds);
            return;
        }

        foreach (var parentEntityId in parentEntityIds)
        {
            // Add returns false for an id already gathered, so its descendants are not added
            // again; e.g. parents {1}, where 1 has descendants 2 and 3, give {1, 2, 3}.
            if (recursiveEntityIds.Add(parentEntityId) && hierarchy.TryGetValue(parentEntityId, out var children))
            {
                recursiveEntityIds.UnionWith(children);
            }
        }
    }
    
    private IReadOnlyDictionary<int, List<int>> GetEntityIdToChildren()
    {
        // Create cache
        if (_entityIdToChildren != null)
        {
            return _entityIdToChildren;
        }
        // The output is cached even when empty or partial, so a failed build is not retried.
        var output = new Dictionary<int, List<int>>();

        // Create nodes if they haven't been created
        if (_hierarchyNodes != null)
        {
            BuildHierarchy();
        }

        // Have to find a root item
        if (_rootChildEntityId != -1 && !_parentIdToChildIds.IsNullOrEmpty())
        {
            // Dictionary.Add throws if a parent is reached twice; the exception is logged, and
            // whatever was gathered stays in the output.
            try
            {
                GatherChildIdsRecursive(output, _rootChildEntityId);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        return _entityIdToChildren = output;
    }

    // Returns all the child entity ids of the parentId
    // Returns all the children entity ids of list of children entity ids
    private List<int> GatherChildIdsRecursive(Dictionary<int, List<int>> dictionary, int parentId)
    {
        if (!_parentIdToChildIds.TryGetValue(parentId, out var children) || children.IsNullOrEmpty())
        {
            // Is not a parent
            return null;
        }

        // Each child is followed directly by its own descendants, in depth-first order; e.g. 1
        // with children 2 and 4, where 2 has child 3, gives 1 → [2, 3, 4].
        var allChildren = new List<int>();
        foreach (var childId in children)
        {
            allChildren.Add(childId);
            var childChildrenIds = GatherChildIdsRecursive(dictionary, childId);
            if (childChildrenIds != null)
            {
                allChildren.AddRange(childChildrenIds);
            }
        }
        // Every parent on the way gets its own entry, so inner nodes can be looked up too.
        dictionary.Add(parentId, allChildren);
        return allChildren;
    }

    public bool HasValidBimProperties()
    {
        // True when there is at least one entity id or at least one qualified property.
        return !_allEntityIds.IsNullOrEmpty() || !_qualifiedProperties.IsNullOrEmpty();
    }
}
