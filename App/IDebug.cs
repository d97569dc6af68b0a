public interface IDebug : System.IDisposable
{
    /// <summary>
    /// Shared by every implementing type; it stays null until one of them assigns it, and only the
    /// one instance it holds receives calls.
    /// </summary>
    protected static IDebug Instance;

    /// <summary>
    /// The instance-side members that each static entry point below forwards to.
    /// </summary>
    protected void AssertInternal(bool condition, string message);
    protected void LogInternal(object message);
    protected void LogWarningInternal(object message);
    protected void LogErrorInternal(object message);
    protected void LogExceptionInternal(global::System.Exception exception);

    public static void Assert(bool condition, string message)
    {
        // While Instance is null, nothing happens and the condition goes unchecked.
        Instance?.AssertInternal(condition, message);
    }

    public static void Log(object message)
    {
        Instance?.LogInternal(message);
    }

    public static void LogWarning(object message)
    {
        Instance?.LogWarningInternal(message);
    }

    public static void LogError(object message)
    {
        Instance?.LogErrorInternal(message);
    }

    public static void LogException(global::System.Exception exception)
    {
        Instance?.LogExceptionInternal(exception);
    }
}
