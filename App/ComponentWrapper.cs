/*
 * Base component that exposes a single Target of type T; when Target is unset, the editor fills it
 * from this object or its children.
 */
using UnityEngine;

public abstract class ComponentWrapper<T> : MonoBehaviour, IComponentWrapper<T>
{
    [field: SerializeField]
    public T Target { get; private set; }
    
    protected virtual void OnValidate()
    {
        if (Target == null)
        {
            Target = GetComponentInChildren<T>();
        }
    }
}
