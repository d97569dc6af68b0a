/// <summary>
/// Identifies a property by its property-set index and its index within that set, and carries a
/// count and a name.
/// </summary>
public struct TrimBimQualifiedProperty : IQualifiedProperty
{
    public int PropertySetIndex;
    public int PropertyIndex;

    public int Count { get; set; }
    public string Name { get; set; }

    public TrimBimQualifiedProperty(int propertySetIndex, int propertyIndex, int count, string name)
    {
        PropertySetIndex = propertySetIndex;
        PropertyIndex = propertyIndex;
        Count = count;
        Name = name;
    }
}
