/// <summary>
/// Callback signature for handlers that receive a single IEvent.
/// </summary>
public delegate void EventReceivedDelegate(IEvent @event);
