/*
 * Keeps PDS filter values keyed by string in key order, each key holding a list of strings; the
 * constructors pass through to SortedDictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class PdsFilterValuesSorted : SortedDictionary<string, List<string>>, IPdsFilterValuesSorted
{
    public PdsFilterValuesSorted() { }
    public PdsFilterValuesSorted(IComparer<string> comparer) : base(comparer) { }
    public PdsFilterValuesSorted(IDictionary<string, List<string>> dictionary) : base(dictionary) { }
    public PdsFilterValuesSorted(IDictionary<string, List<string>> dictionary, IComparer<string> comparer) : base(dictionary, comparer) { }
}
