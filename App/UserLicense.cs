/// <summary>
/// Result of a successful validation: chosen product code, raw policy JSON, and expiry, null when
/// unreadable.
/// </summary>
public class UserLicense
{
    public readonly string ProductCode;
    public readonly string PolicyString;
    public readonly LicenseExpiry LicenseExpiry;

    public UserLicense(string productCode, string policyString, LicenseExpiry licenseExpiry)
    {
        ProductCode = productCode;
        PolicyString = policyString;
        LicenseExpiry = licenseExpiry;
    }
}
