using System;
using System.Collections.Generic;
using UnityEngine;

public class DeferCallsUntilEnabledBehaviour : MonoBehaviour, IDeferCallsUntilEnabled
{
    public OnceOffAction CallWhenEnabled { get; } = new();

    protected virtual void OnEnable()
    {
        CallWhenEnabled.InvokeAndClear();
    }
}

public static class DeferCallsUntilEnabledExtensions
{
    /// <summary> Store a call to be invoked once the component is enabled and active in hierarchy. Returns true if the call was invoked immediately.</summary>
    public static bool CallWhenEnabled(this IDeferCallsUntilEnabled caller, Action call)
    {
        if (caller.IsNullOrDestroyed()) return false;
        if (caller.enabled && caller.gameObject.activeInHierarchy)
        {
            DelayCall.AddUnique(call);
            return false;
        }
        else if(caller.CallWhenEnabled == null)
        {
            call();
            return true;
        }
        else
        {
            caller.CallWhenEnabled.AddUnique(call);
            return false;
        }
    }

    /// <summary> Cancel calls that defer until the caller is enabled and active in heirarchy. </summary>
    public static void DontCallWhenEnabled(this IDeferCallsUntilEnabled caller, Action call)
    {
        caller.CallWhenEnabled?.Remove(call);
    }
}
