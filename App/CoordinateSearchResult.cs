using System;
using System.Collections.Generic;

/// <summary>
/// One page of coordinate reference systems found in a region, as the CRS search endpoint returns
/// it; total counts all matches, not just this page.
/// </summary>
[Serializable]
public class CoordinateSearchResult
{
    public List<CoordinateSystem> results;
    public int total;

    [Serializable]
    public class CoordinateSystem
    {
        public CoordinateSystemId id;
        public string name;
        public string kind;
    }

    [Serializable]
    public class CoordinateSystemId
    {
        public string authority;
        public int code;
    }
}
