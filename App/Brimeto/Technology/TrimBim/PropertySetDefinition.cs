using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A property set: its name (an index into PropertySetNames) and its properties in order.
    /// </summary>
    public class PropertySetDefinition
    {
        public PropertySetDefinition(uint nameId, IList<SinglePropertyDefinition> properties)
        {
            NameId = nameId;
            Properties = properties;
        }

        public uint NameId { get; }

        public IList<SinglePropertyDefinition> Properties { get; }
    }
}
