/// <summary>
/// Holds two observable strings, Error and Failure, for views to watch. The static helpers resolve
/// the registered IConnectionError through Injector and set one value, returning false and changing
/// nothing when no instance is registered.
/// </summary>
public class ConnectionError : IConnectionError
{
    public static bool TrySetError(string error)
    {
        var instance = Injector.TryResolve<IConnectionError>();
        if (instance is null) return false;
        instance.Error.Value = error;
        return true;
    }

    public static bool TrySetFailure(string error)
    {
        var instance = Injector.TryResolve<IConnectionError>();
        if (instance is null) return false;
        instance.Failure.Value = error;
        return true;
    }

    public EventfulValue<string> Error { get; } = new();
    public EventfulValue<string> Failure { get; } = new();
}
