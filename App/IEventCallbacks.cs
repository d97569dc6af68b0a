/*
 * Callbacks are kept per event data type; Remove<T> drops them by type alone, with no callback
 * argument.
 */
using System;

public interface IEventCallbacks
{
	void Add<T>(Action<IEvent<T>> callback) where T : class, IEventData, new();
	void Remove<T>() where T : class, IEventData;
	void Invoke(IEvent iEvent);
	void AssertNoCallbacks();
}
