using System;
using System.Collections;
using System.Text;

/// <summary>
/// Text helpers for the input managers' ToString dumps.
/// </summary>
public static class InputExtensions
{
    /// <summary>
    /// Appends each item; bracketed puts the items in [ ] separated by the delimiter, otherwise each
    /// item starts with the delimiter (a list, one item a line).
    /// </summary>
    public static StringBuilder AppendContents(StringBuilder text, IEnumerable items, string delimiter, bool bracketed, Func<object, string> toString = null)
    {
        if (bracketed) text.Append('[');
        bool first = true;
        foreach (object item in items)
        {
            if (!bracketed || !first) text.Append(delimiter);
            text.Append(toString != null ? toString(item) : item?.ToString() ?? "null");
            first = false;
        }
        if (bracketed) text.Append(']');
        return text;
    }
}
