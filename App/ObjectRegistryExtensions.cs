
public static class ObjectRegistryExtensions
{
  /// <summary>
  /// Does nothing when no registry exists, so objects built without one go unregistered silently.
  /// </summary>
  public static void RegisterObject(this IHasGuid hasGuid)
  {
    IObjectRegistry.Instance?.Add(hasGuid);
  }
  
  public static void UnRegisterObject(this IHasGuid hasGuid)
  {
    IObjectRegistry.Instance?.Remove(hasGuid);
  }

  /// <returns>
  /// true if all guids are present in the <see cref="IObjectRegistry"/><br/>
  /// false otherwise
  /// </returns>
  public static bool AllDependenciesExist(this IHasDependencies hasDependencies)
  {
    // With no registry nothing can be confirmed, so the answer is false. An empty dependency list
    // returns true.
    if (IObjectRegistry.Instance == null)
    {
      return false;
    }
    
    // ReSharper disable once LoopCanBeConvertedToQuery
    foreach (var guid in hasDependencies.DependencyGuids)
    {
      if (!IObjectRegistry.Instance.TryGet(guid, out _))
      {
        return false;
      }
    }

    return true;
  }
}
