/// <summary>
/// App versions, indexed by the project data format version each one introduced.
/// </summary>
public static class LorsaniaVersions
{
	public static readonly string[] BuildDataFormatVersionNames = { "1.0", "2.0", "3.0" };
}
