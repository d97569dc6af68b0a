using System;
using UnityEngine;

public static class ComponentExtensions
{
	/// <summary>
	/// Covers both a plain null reference and a Unity object that has been destroyed but whose
	/// reference is still held.
	/// </summary>
	public static bool IsNullOrDestroyed(this IComponent component)
	{
		// Component implements null-checking
		if (component == null)
			return true;
		
		// Unity overloads == on UnityEngine.Object, so a destroyed component compares equal to
		// null even though the reference is not null.
		if (component is UnityEngine.Object obj && obj == null)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// If obj is a type that exposes a transform property,
	/// set our output variable and return true.
	/// <para/>
	/// Useful when you're not sure if obj is a GameObject, Component, or IComponent.
	/// </summary>
	public static bool TryGetTransform(this object obj, out Transform transform)
	{
		// MonoBehaviour and IComponent both implement null-checking
		if (!Extensions.IsNullOrDestroyed(obj, true))
		{
			// MonoBehaviour and IComponent both have a transform property
			if (obj is Component comp)
			{
				// Component is checked before IComponent, so a MonoBehaviour that also implements
				// IComponent takes this branch.
				transform = comp.transform;
				return true;
			}
			if (obj is IComponent icomp)
			{
				transform = icomp.transform;
				return true;
			}
			if (obj is GameObject go)
			{
				transform = go.transform;
				return true;
			}
		}
		
		// Reached for null or destroyed input, or for any other type. The out value is then null.
		transform = default;
		return false;
	}
	
	/// <summary>
	/// If obj is a type that exposes a gameObject property,
	/// set our output variable and return true.
	/// <para/>
	/// Useful when you're not sure if obj is a GameObject, Component, or IComponent.
	/// </summary>
	public static bool TryGetGameObject(this object obj, out GameObject gameObject)
	{
		// MonoBehaviour and IComponent both implement null-checking
		if (!Extensions.IsNullOrDestroyed(obj, true))
		{
			// MonoBehaviour and IComponent both have a gameObject property
			if (obj is Component comp)
			{
				gameObject = comp.gameObject;
				return true;
			}
			if (obj is IComponent icomp)
			{
				gameObject = icomp.gameObject;
				return true;
			}
			if (obj is GameObject go)
			{
				gameObject = go;
				return true;
			}
		}
		
		// Reached for null or destroyed input, or for any other type. The out value is then null.
		gameObject = default;
		return false;
	}
}
