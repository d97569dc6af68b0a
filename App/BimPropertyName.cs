/*
 * Name with a count, ordered by count descending, then by name.
 */
using System;

public class BimPropertyName : IComparable<BimPropertyName>
{
    public string Name;
    public int Count;

    public BimPropertyName(string name, int count)
    {
        Name = name;
        Count = count;
    }

    public int CompareTo(BimPropertyName other)
    {
        var n = Count.CompareTo(other.Count);
        if (n != 0) return -n;
        return Name.CompareTo(other.Name);
    }
}
