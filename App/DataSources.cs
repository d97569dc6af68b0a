/// <summary>
/// Constant data-source identifiers, each made of a DataDomains name followed by a dot and a
/// suffix.
/// </summary>
public static class DataSources
{
	public const string Bim360Project = "Bim360.Project";

	public const string Bim360Bucket = "Bim360.Bucket";

	public const string BrimetoConnect = "Brimeto.Connect";

	public const string LorsaniaProject = "Lorsania.Project";

	public const string LorsaniaResources = "Lorsania.Resources";
}
