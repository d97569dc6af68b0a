using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Objects that implement <see cref="IHasGuid"/> can be stored<br/>
/// in the <see cref="IObjectRegistry"/>. The ObjectRegistry makes it easy to track<br/>
/// down the objects without referencing around.
/// </summary>
public class ObjectRegistry : IObjectRegistry
{
  public ObjectRegistry()
  {
    Log.Assert(IObjectRegistry.Instance == null, $"{nameof(ObjectRegistry)} already exists.");
    IObjectRegistry.Instance = this;
    // Used only to warn about leftovers. Unloading a scene does not clear entries.
    SceneManager.sceneUnloaded += OnSceneUnloaded;
  }

  public void Dispose()
  {
    IObjectRegistry.Instance = null;
    SceneManager.sceneUnloaded -= OnSceneUnloaded;
  }

  // ReSharper disable once IdentifierTypo
  private readonly Dictionary<string, IHasGuid> GuidToObject = new Dictionary<string, IHasGuid>();
  
  public void Add(IHasGuid obj)
  {
    // Dictionary.Add throws on a duplicate GUID, so an object must not be registered twice.
    GuidToObject.Add(obj.GUID, obj);
  }

  public void Remove(IHasGuid obj)
  {
    GuidToObject.Remove(obj.GUID);
  }

  public bool TryGet(string guid, out IHasGuid hasGUID)
  {
    return GuidToObject.TryGetValue(guid, out hasGUID);
  }
  
  public bool TryGet<T>(string guid, out T hasGUID) where T : IHasGuid
  {
    if (TryGet(guid, out var storedObject))
    {
      // A direct cast, so a stored object of another type throws InvalidCastException instead of
      // returning false.
      hasGUID = (T) storedObject;
      return true;
    }
	    
    hasGUID = default;
    return false;
  }
  
  private void OnSceneUnloaded(Scene scene)
  {
    if (GuidToObject.Count != 0)
    {
      Log.Warning($"Unloaded '{scene.name}' while some objects are still registered: {GuidToObject.Values.DeepToString(limit: 100)}");
    }
  }
}
