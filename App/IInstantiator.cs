using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates objects through dependency injection.
/// </summary>
public interface IInstantiator
{
    /// <summary>
    /// Create an instance of a regular C# object type and perform dependency injection for its constructor.
    /// </summary>
    T Instantiate<T>(T item) where T : class;

    /// <summary>
    /// Create an instance of a MonoBehaviour type and perform dependency injection for it and its children.
    /// </summary>
    T Instantiate<T>(T item, Transform parent, bool worldPositionStays = false) where T : class;

    /// <summary>
    /// Destroy the game object associated with the given item and remove it from valid memory.
    /// </summary>
    void DestroyGameObject(IComponent item);

    /// <summary>
    /// Repeatedly call DestroyGameObject followed by Clear on the given collection.
    /// </summary>
    void DestroyAllAndClear<T>(ICollection<T> collection) where T : IComponent;
}
