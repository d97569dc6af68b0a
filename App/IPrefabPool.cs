/*
 * Declares a disposable pool of prefab instances that are acquired under a parent transform and
 * released singly, or released from a whole collection that is then cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IPrefabPool<T> : IDisposable where T : class
{
    T Prefab { get; }

    T Acquire(Transform parent);
    void Release(T prefab);

    void ReleaseAllAndClear(HashSet<T> items);
    void ReleaseAllAndClear(ICollection<T> items);
    void ReleaseAllAndClear(List<T> items);
}
