/*
 * CreatePropertySetBuilder returns a PropertySetBuilder that calls back into GetDefinitionId to
 * get a shared definition id. A definition is identified by a text key built from the set-name id
 * and the ordered property name ids and types, so the same layout is stored once. Bind then
 * records which entities carry a set's values.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Builds property sets and binds them to entities. Names and equal definitions are shared.
    /// </summary>
    public class PropertiesBuilder
    {
        private readonly Dictionary<string, uint> _propertySetNameIds = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> _propertyNameIds = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> _definitionIds = new Dictionary<string, uint>();

        public PropertySets PropertySets { get; } = new PropertySets();

        public PropertySetBuilder CreatePropertySetBuilder(string propertySetName)
        {
            return new PropertySetBuilder(this, propertySetName);
        }

        /// <summary>
        /// One binding per call: the set's values shared by the given entities.
        /// </summary>
        public void Bind(PropertySetHandle propertySet, IEnumerable<EntityHandle> entities)
        {
            // The entity ids are copied into a new list at call time; the values are passed on as
            // they are.
            PropertySets.PropertySetBindings.Add(new PropertySetBinding(propertySet.DefinitionId, entities.Select(e => e.Id).ToList(), propertySet.Values));
        }

        internal uint GetDefinitionId(string propertySetName, IList<KeyValuePair<string, PropertyType>> properties)
        {
            var nameId = GetId(_propertySetNameIds, PropertySets.PropertySetNames, propertySetName);
            // Property names are registered even when the definition itself already exists.
            var definition = properties.Select(p => new SinglePropertyDefinition(GetId(_propertyNameIds, PropertySets.PropertyNames, p.Key), p.Value)).ToList();
            // For set-name id 3 with properties of name ids 0 and 1, both of type 2, the key is
            // "3:0/2,1/2". The same properties in another order give another key and a new
            // definition.
            var key = nameId + ":" + string.Join(",", definition.Select(p => p.PropertyNameId + "/" + (uint)p.Type));
            if (!_definitionIds.TryGetValue(key, out var id))
            {
                id = (uint)PropertySets.PropertySetDefinitions.Count;
                PropertySets.PropertySetDefinitions.Add(new PropertySetDefinition(nameId, definition));
                _definitionIds.Add(key, id);
            }

            return id;
        }

        /// <summary>
        /// Unlike the GetId in ProductInformationBuilder, this one does not replace null, so a null
        /// name makes the dictionary lookup throw.
        /// </summary>
        private static uint GetId(Dictionary<string, uint> ids, IList<string> names, string name)
        {
            if (!ids.TryGetValue(name, out var id))
            {
                id = (uint)names.Count;
                names.Add(name);
                ids.Add(name, id);
            }

            return id;
        }
    }
}
