/// <summary>
/// A BIM property named with its group ("Group.Property"), with the number of entities that hold
/// it.
/// </summary>
public interface IQualifiedProperty
{
    int Count { get; }
    string Name { get; }
}
