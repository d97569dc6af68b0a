/// <summary>
/// Removes the task with the given UniqueId; the key uses that ID with the "remove" path.
/// </summary>
public class ProgrammeTaskRemoveData : ProgrammeTaskEventData
{
    public int UniqueId;

    public ProgrammeTaskRemoveData()
    { }

    public ProgrammeTaskRemoveData(int uniqueId)
    {
        UniqueId = uniqueId;
    }

    public override string EventPath => Paths.Remove;
    protected override int TaskIdKey => UniqueId;
}
