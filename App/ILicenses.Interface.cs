using System.Collections.Generic;

/// <summary>
/// The product codes a client accepts, in priority order.
/// </summary>
public interface ILicenses
{
    List<string> AllowedProductCodes { get; }
}
