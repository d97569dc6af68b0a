using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The values of one property set definition shared by a group of entities; Values[i] belongs
    /// to property i of the definition.
    /// </summary>
    public class PropertySetBinding
    {
        public PropertySetBinding(uint propertySetDefinitionId, IList<uint> entityIds, IList<uint> values)
        {
            PropertySetDefinitionId = propertySetDefinitionId;
            EntityIds = entityIds;
            Values = values;
        }

        public uint PropertySetDefinitionId { get; }

        public IList<uint> EntityIds { get; }

        public IList<uint> Values { get; }
    }
}
