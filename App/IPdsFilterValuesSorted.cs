using System.Collections.Generic;

/// <summary>
/// PDS field names, in order, with their values sorted.
/// </summary>
public interface IPdsFilterValuesSorted : IReadOnlyDictionary<string, List<string>>
{
}
