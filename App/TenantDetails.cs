/// <summary>
/// Immutable description of one Azure AD B2C tenant. Equality and hashing cover all six strings.
/// The authorize, token and logout endpoints are built from TenantName and PolicyName, and the
/// logout endpoint also appends ClientId as a query value.
/// </summary>
public readonly struct TenantDetails
{
	public readonly string Name;
	public readonly string DisplayName;
	public readonly string TenantId;
	public readonly string ClientId;
	public readonly string TenantName;
	public readonly string PolicyName;

	public TenantDetails(string name, string displayName, string tenantId, string clientId, string tenantName, string policyName)
	{
		Name = name;
		DisplayName = displayName;
		TenantId = tenantId;
		ClientId = clientId;
		TenantName = tenantName;
		PolicyName = policyName;
	}

	// Internal, so the JSON reader keeps using the public constructor.
	internal TenantDetails(string name, string displayName, string tenantId, string clientId, B2CTenantUriBuilder uriBuilder)
		: this(name, displayName, tenantId, clientId, uriBuilder.TenantName, uriBuilder.PolicyName) { }

	/// <summary>
	/// Ordinal string comparison over every field, so two tenants differing only in DisplayName are
	/// unequal.
	/// </summary>
	public override bool Equals(object obj) => obj is TenantDetails details && Name == details.Name && DisplayName == details.DisplayName && TenantId == details.TenantId && ClientId == details.ClientId && TenantName == details.TenantName && PolicyName == details.PolicyName;
	/// <summary>
	/// Combines the same six fields as Equals, keeping the two consistent.
	/// </summary>
	public override int GetHashCode() => System.HashCode.Combine(Name, DisplayName, TenantId, ClientId, TenantName, PolicyName);
	public string BuildAuthorizeUri() => "https://" + TenantName + ".b2clogin.com/"+TenantName+".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/authorize";
	public string BuildTokenUri() => "https://" + TenantName + ".b2clogin.com/"+TenantName+".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/token";
	public string BuildSignoutUri() => "https://" + TenantName + ".b2clogin.com/"+TenantName+".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/logout?client_id=" + ClientId;
	/// <summary>
	/// Space-separated scopes, with the client id itself requested as a scope.
	/// </summary>
	public string BuildTokenScopes() => "openid offline_access " + ClientId;
	/// <summary>
	/// Fixed capabilities, the same for every tenant.
	/// </summary>
	public bool SupportsProfilePicture => false;
	public bool SupportsSignout => true;
	public bool RequiresLicense => true;
}
