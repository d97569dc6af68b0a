/*
 * Both strings are walked with separate indices. A run of digits is compared as a whole number, by
 * its length after leading zeros are stripped and then digit by digit, so no integer parsing can
 * overflow. Other characters compare one at a time after upper-casing.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Orders text as people read it: digit runs by their number ("Task 2" before "Task 10"), letters
/// ignoring case.
/// </summary>
public class NaturalComparer : IComparer<string>
{
    public static readonly NaturalComparer Instance = new NaturalComparer();

    int IComparer<string>.Compare(string x, string y) => Compare(x, y);

    public static int Compare(string x, string y)
    {
        if (ReferenceEquals(x, y)) return 0;
        // Null sorts before any string.
        if (x == null) return -1;
        if (y == null) return 1;

        int i = 0, j = 0;
        while (i < x.Length && j < y.Length)
        {
            if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
            {
                int iEnd = i, jEnd = j;
                while (iEnd < x.Length && char.IsDigit(x[iEnd])) iEnd++;
                while (jEnd < y.Length && char.IsDigit(y[jEnd])) jEnd++;
                // Example: "007" and "7" both become "7" and tie here, so the walk moves on and
                // the final ordinal fallback decides.
                var a = x.Substring(i, iEnd - i).TrimStart('0');
                var b = y.Substring(j, jEnd - j).TrimStart('0');
                var result = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                if (result != 0) return result;
                i = iEnd;
                j = jEnd;
                continue;
            }

            var charResult = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
            if (charResult != 0) return charResult;
            i++;
            j++;
        }

        // When one string runs out, the one with more left sorts later. A full tie falls back to
        // ordinal comparison, so 0 is returned only for equal strings.
        var lengthResult = (x.Length - i).CompareTo(y.Length - j);
        return lengthResult != 0 ? lengthResult : string.CompareOrdinal(x, y);
    }
}
