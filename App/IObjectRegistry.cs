/*
 * Declares a registry of IHasGuid objects found by GUID string, with an optional typed lookup and
 * a static Instance field.
 */
using UnityEngine;

public interface IObjectRegistry
{
    public static IObjectRegistry Instance;
    void Add(IHasGuid obj);
    void Remove(IHasGuid obj);
    bool TryGet(string guid, out IHasGuid hasGUID);
    bool TryGet<T>(string guid, out T hasGUID) where T : IHasGuid;
}
