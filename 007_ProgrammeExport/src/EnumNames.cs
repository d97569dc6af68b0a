using System;

/// <summary>
/// Cached names and values of an enum, in declaration order.
/// </summary>
public static class EnumNames<T> where T : struct, Enum
{
    public static readonly T[] Values = Enum.GetValues<T>();
    public static readonly string[] Names = Array.ConvertAll(Values, value => value.ToString());

    public static int GetIndex(T value) => Array.IndexOf(Values, value);
}
