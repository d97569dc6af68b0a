/// <summary>
/// Event data announcing a new programme, sent on the "new" path.
/// </summary>
public class ProgrammeCreateData : ProgrammeEventData
{
    public string UniqueId;
    public string BucketKey;
    public string ObjectId;

    public override string EventPath => Paths.New;
}
