/// <summary>
/// Assigns search-set model links to a task.
/// </summary>
public class ProgrammeTaskAssignSearchSetBimLinksData : ProgrammeTaskEventData
{
    public int TaskId;
    public TaskSearchSetBimLinks TaskSearchSetBimLinks;

    public override string EventPath => Paths.SearchSetBimLinks;
    protected override int TaskIdKey => TaskId;
}
