using UnityEngine;

/// <summary>
/// Notifies listeners when a connection error has occurred.
/// </summary>
public interface IConnectionError
{
    /// <summary>
    /// Separate values for errors and failures, so listeners can react to each one.
    /// </summary>
    EventfulValue<string> Error { get; }
    EventfulValue<string> Failure { get; }
}
