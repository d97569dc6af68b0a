using System.Collections.Generic;

/// <summary>
/// PDS field names with the values found for each.
/// </summary>
public interface IPdsFilterValues : IReadOnlyDictionary<string, HashSet<string>>
{
}
