using System;
using System.Collections.Generic;

/// <summary>
/// An event that is delayed until <see cref="DelayCall"/> is called at the end of the frame.
/// </summary>
/// <typeparam name="T">Type of parameter.</typeparam>
public class DelayedEvent<T>
{
    /// <summary>
    /// Schedules an instance of this delegate to be invoked.
    /// </summary>
    public readonly Action<T> Invoke;

    /// <summary>
    /// Cache of <see cref="DelayedValues"/> to avoid hidden reference duplicates.
    /// </summary>
    private static readonly Queue<T> Values = new Queue<T>();
    /// <summary>
    /// Values of this event that are scheduled to invoke.
    /// </summary>
    private readonly HashSet<T> DelayedValues = new HashSet<T>();
    /// <summary>
    /// Delegate that cannot change. This is so that the same delegate can be unregistered afterwards.
    /// </summary>
    private readonly Action InvokeDelayedEventsDelegate;

    /// <summary>
    /// Called when this event is invoked.
    /// </summary>
    public event Action<T> OnDelayedEvent = delegate { };

    /// <summary>
    /// Initialises the delayed event with an optional delegate.
    /// </summary>
    /// <param name="onDelayedEvent">Functionality of this event when invoked.</param>
    public DelayedEvent(Action<T> onDelayedEvent = null)
    {
        // This replaces the empty default handler. A null argument leaves the event null, hence
        // the null check in InvokeDelayedEvents.
        OnDelayedEvent = onDelayedEvent;
        // Stored once, so every Invoke passes the same delegate to DelayCall.AddUnique. Repeated
        // invokes in one frame then schedule a single flush.
        InvokeDelayedEventsDelegate = InvokeDelayedEvents;
        Invoke = (value) =>
        {
            // A set, so the same value invoked several times before the flush is delivered once.
            DelayedValues.Add(value);
            DelayCall.AddUnique(InvokeDelayedEventsDelegate);
        };
    }

    /// <summary>
    /// Invoked with <see cref="DelayCall"/>. Copies the current set of <see cref="DelayedValues"/> to another set,
    /// clears the original, and invokes <see cref="OnDelayedEvent"/> for each value in the new set.
    /// </summary>
    private void InvokeDelayedEvents()
    {
        // With no handler, pending values are kept in the set rather than dropped.
        if (OnDelayedEvent == null || DelayedValues.Count == 0)
        {
            return;
        }

        // Values is static and shared by every event of the same T. Each flush enqueues and then
        // dequeues exactly this many, leaving the queue as it found it.
        int count = DelayedValues.Count;
        foreach (var value in DelayedValues)
        {
            // Push to values cache to avoid creating a new collection every time
            Values.Enqueue(value);
        }

        // Cleared before handlers run. A handler that invokes this event again fills a fresh set
        // and schedules another flush instead of changing the set being read.
        DelayedValues.Clear();

        // Invoke event until it's processed the amount of values it had, to include nested events
        while (count-- > 0)
        {
            // Get the values in order added
            var value = Values.Dequeue();
            
            OnDelayedEvent.Invoke(value);
        }
    }
}
