/*
 * Bundles an event with its success and failure callbacks as one immutable value whose equality
 * compares all three fields.
 */
using System;
using System.Collections.Generic;

public readonly struct EventAndActions
{
    public readonly IEvent Event;
    public readonly Action<IEvent> OnSuccess;
    public readonly Action OnFailure;

    public EventAndActions(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        Event = @event;
        OnSuccess = onSuccess;
        OnFailure = onFailure;
    }

    /// <summary>
    /// Callbacks compare by delegate equality (same target and method), so two separately created
    /// delegates to one method on one object still match.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is EventAndActions other
            && EqualityComparer<IEvent>.Default.Equals(Event, other.Event)
            && EqualityComparer<Action<IEvent>>.Default.Equals(OnSuccess, other.OnSuccess)
            && EqualityComparer<Action>.Default.Equals(OnFailure, other.OnFailure);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Event, OnSuccess, OnFailure);
    }
}
