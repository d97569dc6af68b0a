namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// One property of a set: its name (an index into PropertyNames) and its type.
    /// </summary>
    public struct SinglePropertyDefinition
    {
        public SinglePropertyDefinition(uint propertyNameId, PropertyType type)
        {
            PropertyNameId = propertyNameId;
            Type = type;
        }

        public uint PropertyNameId { get; }

        public PropertyType Type { get; }
    }
}
