/// <summary>
/// Value type holding two settable strings: a domain and a client ID.
/// </summary>
public struct GisAuthConfig
{
	public string Domain { get; set; }
	public string ClientID { get; set; }
}
