/// <summary>
/// Constant names for three data domains, each value equal to its field name.
/// </summary>
public static class DataDomains
{
	public const string Bim360 = "Bim360";

	public const string Brimeto = "Brimeto";

	public const string Lorsania = "Lorsania";
}
