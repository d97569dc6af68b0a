/*
 * Extension helpers for Unity console logging: reporting unhandled values, temporary debug prints
 * that return their input so they can wrap an expression, a try-and-log wrapper, and logging every
 * change of an EventfulValue.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;


public static class UtilityLogger
{
    public static void LogUnhandled<T>(this T value)
    {
        Debug.LogError(Unhandled.GetUnhandledMessage(value));
    }
    
    /// <summary>
    /// The compiler fills prefix with the calling member's name unless one is passed.
    /// </summary>
    [HideInCallstack]
    [Obsolete("Remove any calls to this method before comitting")]
    public static T LogTemp<T>(this T value, [CallerMemberName]string prefix = null)
    {
        if (value is Exception e) {
            Debug.LogException(e);
        } else {
            // A Unity object value is passed as the log context, so selecting the message
            // highlights it in the editor.
            Debug.Log($"{prefix}: {value}", value as UnityEngine.Object);
        }

        return value;
    }


    [HideInCallstack]
    [Obsolete("Remove any calls to this method before comitting")]
    public static T LogTemp<T>(this T value, params object[] objects)
    {
        var context = value as UnityEngine.Object;
        var text = value != null ? value.ToString() : "null";

        foreach (var obj in objects)
        {
            // A null argument adds nothing after the separator: 5.LogTemp("a", null) logs "5, a,
            // ".
            text += ", " + (obj != null ? obj.ToString() : null);

            // The first Unity object becomes the context, unless the value itself already is one.
            if (context == null && obj is UnityEngine.Object unityObject)
            {
                context = unityObject;
            }
        }
        
        Debug.Log(text, context);
        
        return value;
    }
    
    
    
    [HideInCallstack]
    [Obsolete("Remove any calls to this method before comitting")]
    public static void TryCatchLog(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    

    public static EventfulValue<T> LogChanges<T>(this EventfulValue<T> eventful, string name = null, Func<T, string> toString = null)
    {
        if (string.IsNullOrEmpty(name)) {
            name = typeof(T).Name;
        }
        eventful.OnValueChangedFromTo += (from, to) =>
        {
            // Uses the custom formatter when given, falling back to ToString if it returns null;
            // null values print as Null.
            var fromText = from != null ? (toString?.Invoke(from) ?? from.ToString()) : "Null";
            var toText   = to   != null ? (toString?.Invoke(to)   ?? to.ToString())   : "Null";
            
            Debug.Log($"{name} changed from '{fromText}' to '{toText}'");
        };

        return eventful;
    }
}
