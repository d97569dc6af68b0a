using System;

/// <summary>
/// Cached names and values of an enum, in declaration order.
/// </summary>
public static class EnumNames<T> where T : Enum
{
    public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));
    public static readonly string[] Names = Array.ConvertAll(Values, value => value.ToString());

    public static int GetIndex(T value) => Array.IndexOf(Values, value);
}
