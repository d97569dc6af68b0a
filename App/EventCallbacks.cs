/*
 * Routes incoming events to handlers registered per payload type. Add creates a sample T to read
 * its base key and indexes the handler both by that key and by the type. Invoke rebuilds the base
 * key from the event's Key and builds a TypedEvent<T> by reflection, which deserializes the JSON.
 * It then checks the payload with FeatureEnforcerCommon.EnforceReceive and calls the handler.
 * Exceptions raised while handling are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class EventCallbacks : IEventCallbacks
{
	private readonly Dictionary<string, EventCallback> EventBaseKeyToCallback = new Dictionary<string, EventCallback>();
	private readonly Dictionary<Type, EventCallback> DataTypeToCallback = new Dictionary<Type, EventCallback>();

	public class EventCallback
	{
		/// <summary>
		/// Signature used to find the TypedEvent&lt;T&gt;(IEvent) constructor.
		/// </summary>
		private static readonly Type[] TypedEventConstructorParameterTypes = { typeof(IEvent) };

		public readonly string EventBaseKey;
		public readonly ConstructorInfo TypedEventConstructor;
		public readonly Action<IEvent> Callback;

		private EventCallback(string eventBaseKey, ConstructorInfo typedEventConstructor, Action<IEvent> callback)
		{
			EventBaseKey = eventBaseKey;
			TypedEventConstructor = typedEventConstructor;
			Callback = callback;
		}
		/// <summary>
		/// Shared by every EventCallback; CreateTypedEvent overwrites its one slot before each
		/// constructor call.
		/// </summary>
		private static readonly object[] OneObject = new object[1];

		/// <summary>
		/// T is instantiated only to read EventBaseKey, because the key comes from instance
		/// properties.
		/// </summary>
		public static EventCallback Create<T>(Action<IEvent<T>> callback) where T : class, IEventData, new()
		{
			var dataType = typeof(T);
			var baseData = (IEventData)Activator.CreateInstance(dataType);
			var typedEventType = typeof(TypedEvent<>).MakeGenericType(dataType);
			var typedEventConstructor = typedEventType.GetConstructor(TypedEventConstructorParameterTypes);
			return new EventCallback(
				baseData.EventBaseKey,
				typedEventConstructor,
				ievent => callback((IEvent<T>)ievent));
		}

		public BaseEvent CreateTypedEvent(IEvent iEvent)
		{
			OneObject[0] = iEvent;
			return (BaseEvent)TypedEventConstructor.Invoke(OneObject);
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate. The same type registered twice throws, and so do two
	/// types that share a base key.
	/// </summary>
	public void Add<T>(Action<IEvent<T>> callback) where T : class, IEventData, new()
	{
		var dataType = typeof(T);
		var eventCallback = EventCallback.Create(callback);
		EventBaseKeyToCallback.Add(eventCallback.EventBaseKey, eventCallback);
		DataTypeToCallback.Add(dataType, eventCallback);
	}

	/// <summary>
	/// Removes both index entries; an unregistered type is a no-op.
	/// </summary>
	public void Remove<T>() where T : class, IEventData
	{
		var dataType = typeof(T);
		EventCallback eventCallback;
		if (DataTypeToCallback.TryGetValue(dataType, out eventCallback))
		{
			EventBaseKeyToCallback.Remove(eventCallback.EventBaseKey);
			DataTypeToCallback.Remove(dataType);
		}
	}

	public void Invoke(IEvent iEvent)
	{
		var eventBaseKey = BuildBaseKey(iEvent);
		EventCallback eventCallback;
		// Events with no registered base key are dropped without a log.
		if (EventBaseKeyToCallback.TryGetValue(eventBaseKey, out eventCallback))
		{
			try
			{
				var typedIEvent = eventCallback.CreateTypedEvent(iEvent);

				// The handler is skipped when the payload's feature is refused on receive.
				if (!FeatureEnforcerCommon.EnforceReceive(typedIEvent.BaseData))
					return;

				eventCallback.Callback(typedIEvent);
			}
			catch (Exception ex)
			{
				// ConstructorInfo.Invoke wraps a constructor's exception, including a JSON error,
				// in TargetInvocationException, so the innermost cause is logged.
				while (ex.InnerException != null)
					ex = ex.InnerException;

				var errorLine = $"\n\n{ex}\n";

				Log.Error($"{ex.GetType().Name} occurred while handling {iEvent.ObjectType} event: {iEvent.DataJson}" + errorLine);
			}
		}
	}

	/// <summary>
	/// MoveNext skips one segment and TryGetNext takes the next, keeping every second segment.
	/// "p1/object/abc/transform" gives "object/transform", which equals the payload's EventBaseKey.
	/// "p1/project/p1/accessDate/u7" gives "project/accessDate".
	/// </summary>
	public static string BuildBaseKey(IEvent iEvent)
	{
		var sb = ObjectPool.AcquireStringBuilder();
		var splitKey = iEvent.SpliterateKey();
		while (splitKey.MoveNext())
			if (splitKey.TryGetNext(out string splitValue))
			{
				if (sb.Length > 0)
					sb.Append('/');
				sb.Append(splitValue);
			}
		return sb.ReleaseToString();
	}

	/// <summary>
	/// Logs each registration still present with its handler method; it does not throw.
	/// </summary>
	public void AssertNoCallbacks()
	{
		if (DataTypeToCallback.Count == 0)
			return;

		foreach (var dataTypeToEventCallbackPair in DataTypeToCallback)
		{
			var type = dataTypeToEventCallbackPair.Key;
			var eventCallback = dataTypeToEventCallbackPair.Value;
			Log.Error($"Callback for {type} is still registered:"
				+ $" {eventCallback.Callback.Method.DeclaringType}.{eventCallback.Callback.Method.Name}");
		}
	}
}
