/*
 * Gets the component of type T on this object the first time it is used and keeps it.
 */
using UnityEngine;

public abstract class SetUIValue<T> : MonoBehaviour
{
    private T _uiElement;
    
    public T UiElement
    {
        get
        {
            return _uiElement ??= GetComponent<T>();
        }
    }
}
