/// <summary>
/// Event data removing a programme identified by its unique ID.
/// </summary>
public class ProgrammeRemoveData : ProgrammeEventData
{
    public string UniqueId;

    public override string EventPath => Paths.Remove;
}
