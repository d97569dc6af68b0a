/// <summary>
/// Renames the task with the given UniqueId.
/// </summary>
public class ProgrammeTaskRenameData : ProgrammeTaskEventData
{
    public int UniqueId;
    public string Name;

    public override string EventPath => Paths.Rename;

    protected override int TaskIdKey => UniqueId;
}
