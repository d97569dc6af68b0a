/// <summary>
/// A region the user can sign in to, as listed by the config host, with its tenant's sign-in details.
/// </summary>
public struct RegionAuth
{
	public string Name;
	public string DisplayName;
	public TenantDetails TenantDetails;
}
