/*
 * Checks Licensing.Validate against unsigned JWTs built from (type, value) claim pairs. A token
 * carrying several licence, policy and trial claims is accepted, and the chosen licence and the
 * global feature levels are read back. Tokens with no policies, no allowed product or an expired
 * trial are then refused, which clears UserLicense and raises OnUserLicenseError with the email.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Xunit;

public class LicensingTests
{
    /// <summary>
    /// An unsigned token holding the given (type, value) claims; Validate reads claims only.
    /// </summary>
    static JwtSecurityToken Token(params (string type, string value)[] claims)
        => new JwtSecurityToken(claims: claims.Select(c => new Claim(c.type, c.value)));

    [Fact]
    public void ValidatePicksTheHighestAllowedLicenceAndRefusesBadTokens()
    {
        var licensing = new Licensing(new LicensesPC());
        string refusedEmail = null;
        licensing.OnUserLicenseError += email => refusedEmail = email;

        // Of TBBView and TBB, TBB is expected to win, and of Read and Full, Full. The empty trial
        // claim is passed over and the other one gives 3 remaining days.
        Assert.True(licensing.Validate("id", "a@b.c", Token(
            ("iddLicenses", "TBBView"), ("iddLicenses", "TBB"),
            ("iddPolicies", "{\"Application\":\"Read\"}"), ("iddPolicies", "{\"Application\":\"Full\",\"Tooltips\":\"Hide\"}"),
            ("iddTrialExpiries", ""), ("iddTrialExpiries", "{\"isTrial\":true,\"daysRemaining\":3}"))));
        var license = licensing.UserLicense.Value;
        Assert.Equal("TBB", license.ProductCode);
        Assert.Equal(3, license.LicenseExpiry.DaysRemaining);
        Assert.Equal(FeatureLevel.Full, Features.Projects.Level);
        Assert.Equal(FeatureLevel.Hide, Features.Tooltips.Level);

        // Missing policy claims, no allowed product code, an expired trial.
        Assert.False(licensing.Validate("id", "a@b.c", Token(("iddLicenses", "TBB"))));
        // A refusal leaves no licence behind from the earlier accepted token.
        Assert.Null(licensing.UserLicense.Value);
        Assert.Equal("a@b.c", refusedEmail);
        // An empty policy claim is accepted with TBB but not with an unknown product code.
        Assert.False(licensing.Validate("id", "a@b.c", Token(("iddLicenses", "Other"), ("iddPolicies", ""))));
        Assert.True(licensing.Validate("id", "a@b.c", Token(("iddLicenses", "TBB"), ("iddPolicies", ""))));
        // Even with TBB and a policy claim present, a trial with -1 days remaining is refused.
        Assert.False(licensing.Validate("id", "a@b.c", Token(("iddLicenses", "TBB"), ("iddPolicies", ""),
            ("iddTrialExpiries", "{\"isTrial\":true,\"daysRemaining\":-1}"))));
        Assert.Null(licensing.UserLicense.Value);
    }
}
