public static class RefFuncExtensions
{
    /// <summary>
    /// Passes value through every handler in turn and returns what the last one left.
    /// </summary>
    public static T Invoke<T>(RefFunc<T> func, T value)
    {
        func?.Invoke(ref value);
        return value;
    }
}
