/*
 * A component that raises an event when its GameObject is destroyed. Add reuses an existing
 * component before adding a new one, then subscribes the action.
 */
using System;
using UnityEngine;

public class OnDestroyEvent : MonoBehaviour
{
	public event Action CallOnDestroy;
	protected virtual void OnDestroy()
	{
		CallOnDestroy?.Invoke();
	}

	public static OnDestroyEvent Add(GameObject gameObject, Action action)
	{
		if(!gameObject.TryGetComponent(out OnDestroyEvent onDestroy))
		{
			onDestroy = gameObject.AddComponent<OnDestroyEvent>();
		}
		onDestroy.CallOnDestroy += action;
		return onDestroy;
	}
}
