/*
 * Lists, per app variant, the product codes a token may license; Licensing.Validate takes the
 * first code in this order that the token carries, so earlier codes win. Each get returns a new
 * list.
 */
using System.Collections.Generic;

public class LicensesPC : ILicenses
{
    public List<string> AllowedProductCodes => new List<string>{"LorsaniaAdmin", "TBBUltimate", "TBB", "TBBLite", "TBBView"};
}

public class LicensesXR : ILicenses
{
    public List<string> AllowedProductCodes => new List<string> { "LorsaniaAdmin", "TBBUltimate", "TBB", "TBBLite", "TBBXR" };
}

public class LicensesCSharpAPI : ILicenses
{
    public List<string> AllowedProductCodes => new List<string> { "LorsaniaAdmin", "TBBUltimate", "TBB", "TBBLite", "TBBView", "TBBXR" };
}

public class LicensesUltimate : ILicenses
{
    public List<string> AllowedProductCodes => new List<string> { "LorsaniaAdmin", "TBBUltimate" };
}
