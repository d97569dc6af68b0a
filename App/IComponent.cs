/*
 * Mirrors Unity component members, lowercase names included, along with the component lookup
 * methods, so scene objects can be used through an interface.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IComponent : IHasTransform
{
    string name { get; }
    GameObject gameObject { get; }
    bool enabled { get; set; }
    bool TryGetComponent<T>(out T component);
    T GetComponent<T>();
    T[] GetComponents<T>();
    void GetComponentsInChildren<T>(bool includeInactive, List<T> results);
}
