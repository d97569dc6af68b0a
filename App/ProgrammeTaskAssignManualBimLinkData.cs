/// <summary>
/// Assigns manual BIM links to one task, keyed by TaskId.
/// </summary>
public class ProgrammeTaskAssignManualBimLinkData : ProgrammeTaskEventData
{
    public int TaskId;
    public TaskManualBimLinks TaskManualBimLinks;

    public override string EventPath => Paths.ManualBimLinks;
    protected override int TaskIdKey => TaskId;
}
