using System;

/// <summary>
/// Execute some action upon being disposed. Intended for use as a using statement.<br/>
/// <br/>
/// 
/// <code>
/// using (new ActionOnDispose(() => {}))
/// {
///   // some code
/// } // executes onDispose at this point.
/// </code>
/// </summary>
public struct ActionOnDispose : IDisposable
{
  /// <summary>
  /// A public mutable field. A copied struct runs the same action on its own Dispose, and a default
  /// instance runs nothing.
  /// </summary>
  public System.Action OnDispose;

  public ActionOnDispose(System.Action onDispose)
  {
    OnDispose = onDispose;
  }
  
  public void Dispose()
  {
    OnDispose?.Invoke();
  }
}
