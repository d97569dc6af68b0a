/*
 * Checks a login token against this app's allowed product codes and publishes the outcome through
 * UserLicense. License and policy claims are paired by position, the first allowed code found
 * picks the pair, its policy is applied to the shared Features tree, and its expiry is parsed.
 * Each rejection clears UserLicense, logs an error and raises OnUserLicenseError with the email.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json;

public class Licensing : ILicensing
{
    public List<string> AllowedProductCodes { get; }
    /// <summary>
    /// Starts with an empty handler, so invoking it never needs a subscriber.
    /// </summary>
    public event Action<string> OnUserLicenseError = a => { };

    public EventfulValue<UserLicense> UserLicense { get; } = new EventfulValue<UserLicense>();

    IReadOnlyEventfulValue<UserLicense> ILicensing.UserLicense => UserLicense;

    public Licensing(ILicenses licenses)
    {
        AllowedProductCodes = licenses.AllowedProductCodes;
    }

    public bool Validate(string id, string email, JwtSecurityToken jwt)
    {
        List<Claim> licenses = jwt.Claims.Where(claim => claim.Type.Equals("iddLicenses", StringComparison.InvariantCultureIgnoreCase)).ToList();
        List<Claim> policies = jwt.Claims.Where(claim => claim.Type.Equals("iddPolicies", StringComparison.InvariantCultureIgnoreCase)).ToList();
        List<Claim> expiries = jwt.Claims.Where(claim => claim.Type.Equals("iddTrialExpiries", StringComparison.InvariantCultureIgnoreCase)).ToList();

        // Claims are matched by index, so counts must agree: licenses[i] goes with policies[i]
        // and, if present, expiries[i].
        if (licenses.IsNullOrEmpty() || policies.IsNullOrEmpty() || licenses.Count != policies.Count)
        {
            Log.Error($"{id} - the access_token is missing required claims: iddLicenses or iddPolicies");
            UserLicense.Value = null;
            OnUserLicenseError?.Invoke(email);
            return false;
        }

        string licenseString = string.Empty;
        string policyString = string.Empty;
        string expiryString = string.Empty;
        // Example: allowed codes [A, B] and token licenses [B, A] pick A at index 1 and take
        // policy 1, because the outer loop follows the allowed order.
        for (int i = 0; i < AllowedProductCodes.Count; i++)
        {
            int index = licenses.FindIndex(x => x.Value == AllowedProductCodes[i]);
            if (index > -1)
            {
                licenseString = licenses[index].Value;
                policyString = policies[index].Value;
                expiryString = index < expiries.Count ? expiries[index].Value : string.Empty;
                break;
            }
        }

        if (string.IsNullOrEmpty(licenseString))
        {
            Log.Error($"{id} - the access_token does not have an iddLicense for any Lorsania product");
            UserLicense.Value = null;
            OnUserLicenseError?.Invoke(email);
            return false;
        }

        Log.Message($"the access_token has iddLicenses: {string.Join(", ", licenses.Select(x => x.Value))}");
        Log.Message($"the access_token is using iddLicense: {licenseString}, policy: {policyString}, expiry: {expiryString}");

        // An empty policy leaves the current feature levels as they are.
        if (!string.IsNullOrEmpty(policyString))
        {
            try
            {
                FeaturePolicy.DeserializeFeatures(policyString);
            }
            catch (Exception e)
            {
                Log.Error($"{id} - the access_token's license policy cannot be applied");
                Log.Exception(e);
                UserLicense.Value = null;
                OnUserLicenseError?.Invoke(email);
                return false;
            }
        }

        LicenseExpiry expiryData;
        try
        {
            // Any failure in this block, such as bad expiry JSON, leaves expiryData null and the
            // license is accepted; only a parsed negative DaysRemaining rejects it.
            expiryData = JsonConvert.DeserializeObject<LicenseExpiry>(expiryString);
            if (expiryData.DaysRemaining < 0)
            {
                Log.Error($"{id} - the access_token's license has expired");
                UserLicense.Value = null;
                OnUserLicenseError?.Invoke(email);
                return false;
            }
        }
        catch
        {
            expiryData = null;
        }

        UserLicense.Value = new UserLicense(
            licenseString,
            policyString,
            expiryData);
        return true;
    }

    public void Signout()
    {
        // Clears only the license; feature levels set by a policy stay as they are.
        UserLicense.Value = null;
    }
}
