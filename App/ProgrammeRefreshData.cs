/// <summary>
/// Refresh event carrying the same fields as programme creation data.
/// </summary>
public class ProgrammeRefreshData : ProgrammeCreateData
{
    public override string EventPath => Paths.Refresh;
}
