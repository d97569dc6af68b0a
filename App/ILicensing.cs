using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;

/// <summary>
/// Turns a sign-in token's licence claims into the user's licence.
/// </summary>
public interface ILicensing
{
    List<string> AllowedProductCodes { get; }
    IReadOnlyEventfulValue<UserLicense> UserLicense { get; }

    /// <summary>
    /// Raised with the user's email when a token holds no usable licence.
    /// </summary>
    event Action<string> OnUserLicenseError;

    bool Validate(string id, string email, JwtSecurityToken jwt);
    void Signout();
}
