using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A scene object which runs coroutines - to be accessed from non-scene objects.
/// </summary>
public interface ICoroutineRunner : IComponent
{
    Coroutine StartCoroutine(IEnumerator coroutine);
    void StopCoroutine(Coroutine coroutine);
    /// <summary>
    /// Update actions run every frame until they are removed.
    /// </summary>
    void AddUpdateAction(Action update);
    void RemoveUpdateAction(Action update);
    /// <summary>
    /// Late-update actions run after the update actions each frame.
    /// </summary>
    void AddLateUpdateAction(Action update);
    void RemoveLateUpdateAction(Action update);
}
