/*
 * Maps string keys to sets of string values for PDS filtering, inheriting all behaviour from
 * Dictionary. Each constructor passes its arguments straight to the matching base constructor, so
 * capacity, seed contents and key comparer act as in Dictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class PdsFilterValues : Dictionary<string, HashSet<string>>, IPdsFilterValues
{
    public PdsFilterValues() { }
    public PdsFilterValues(IDictionary<string, HashSet<string>> dictionary) : base(dictionary) { }
    public PdsFilterValues(IEnumerable<KeyValuePair<string, HashSet<string>>> collection) : base(collection) { }

    /// <summary>
    /// Pass a comparer such as StringComparer.OrdinalIgnoreCase to make key lookups ignore case.
    /// </summary>
    public PdsFilterValues(IEqualityComparer<string> comparer) : base(comparer) { }
    public PdsFilterValues(int capacity) : base(capacity) { }

    public PdsFilterValues(IDictionary<string, HashSet<string>> dictionary, IEqualityComparer<string> comparer) : base(dictionary, comparer) { }
    public PdsFilterValues(IEnumerable<KeyValuePair<string, HashSet<string>>> collection, IEqualityComparer<string> comparer) : base(collection, comparer) { }
    public PdsFilterValues(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer) { }
}
