using System;
using System.Collections.Generic;
using System.Security.Claims;

/// <summary>
/// Reads the signed-in user from a token's claims.
/// </summary>
public static class AuthUtils
{
	/// <summary>
	/// Claim types that carry the user's email, in the order they are looked for.
	/// </summary>
	static readonly string[] EmailClaimTypes = { "email", "emails", ClaimTypes.Email, "preferred_username", "upn" };

	/// <summary>
	/// Finds the first claim holding an email address; false when there is none.
	/// </summary>
	public static bool TryFindEmail(IEnumerable<Claim> claims, out string email)
	{
		foreach (var type in EmailClaimTypes)
		{
			foreach (var claim in claims)
			{
				if (string.Equals(claim.Type, type, StringComparison.OrdinalIgnoreCase) && claim.Value.Contains('@'))
				{
					email = claim.Value;
					return true;
				}
			}
		}
		email = null;
		return false;
	}
}
