/*
 * Expiry details read from a license's JSON; a missing or unparsable date becomes
 * DateTime.MaxValue, which reads as no expiry, and the stored date is always marked UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

public class LicenseExpiry
{
    public readonly bool IsTrial;
    public readonly DateTime ExpiryDate;
    public readonly int DaysRemaining;
    [JsonConstructor]
    public LicenseExpiry(bool isTrial, string expiryDateString, int daysRemaining)
    {
        IsTrial = isTrial;
        DaysRemaining = daysRemaining;
        if (expiryDateString.IsNullOrEmpty() || !DateTime.TryParse(expiryDateString, null, DateTimeStyles.AdjustToUniversal, out ExpiryDate))
        {
            ExpiryDate = DateTime.MaxValue;
        }
        ExpiryDate = DateTime.SpecifyKind(ExpiryDate, DateTimeKind.Utc);
    }
}
