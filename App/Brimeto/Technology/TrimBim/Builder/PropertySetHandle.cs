using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// A built property set, ready to be bound to entities: its definition and its values.
    /// </summary>
    public sealed class PropertySetHandle
    {
        public PropertySetHandle(uint definitionId, IList<uint> values)
        {
            DefinitionId = definitionId;
            Values = values;
        }

        public uint DefinitionId { get; }

        public IList<uint> Values { get; }
    }
}
