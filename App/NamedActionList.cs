/// <summary>
/// An eventful list of NamedAction entries with no members of its own.
/// </summary>
public class NamedActionList : EventfulList<NamedAction>
{
}
