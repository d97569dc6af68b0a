/*
 * An immutable pair of a name and a callback, compared by both fields, with helpers that return
 * modified copies. WithoutActionIf keeps the name but drops the action when its flag is true.
 */
using System;
using UnityEngine.Events;

public readonly struct NamedAction : IEquatable<NamedAction>
{
    public readonly string Name;
    public readonly UnityAction Action;

    public NamedAction(string name, UnityAction action = null)
    {
        Name = name;
        Action = action;
    }

    public override bool Equals(object obj)
    {
        return obj is NamedAction action && Equals(action);
    }

    public bool Equals(NamedAction action)
    {
        // Delegate equality compares target and method, so two actions wrapping the same method on
        // the same object are equal.
        return Name == action.Name && Action == action.Action;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Action);
    }

    public NamedAction WithAction(UnityAction action)
    {
        return new NamedAction(Name, action);
    }

    public NamedAction WithName(string name)
    {
        return new NamedAction(name, Action);
    }

    public NamedAction WithoutActionIf(bool clear)
    {
        return new NamedAction(Name, clear ? null : Action);
    }
}
