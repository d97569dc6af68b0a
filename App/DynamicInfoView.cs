/*
 * Builds a list of rows by cloning a template item under a content root. Each row shows several
 * string values and can optionally react to clicks. Created rows are tracked in Items so that
 * ClearItems can destroy them all at once. The explicit IComponent and IHasTransform members
 * forward to the underlying MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class DynamicInfoView : MonoBehaviour, IDynamicInfoView, IComponent, IHasTransform
{
	[Inject]
	public readonly IInstantiator Instantiator;
	
	[field: SerializeField]
	public Transform ContentRoot { get; private set; }
	
	[field: SerializeField]
	public TBNodeItemMultiValue TemplateItem { get; private set; }
	
	public readonly HashSet<TBNodeItem> Items = new();
	
	
	public virtual TBNodeItem AddItem(params string[] values)
	{
		// The injected instantiator clones TemplateItem as a child of ContentRoot.
		var item = Instantiator.Instantiate<TBNodeItemMultiValue>(TemplateItem, ContentRoot, false);
		item.SetValues(values);
		Items.Add(item);
		return item;
	}
	
	public virtual TBNodeItem AddItem(Action onClick, params string[] values)
	{
		var item = AddItem(values);
		// onClick is called only when the row fires its listener, so a null onClick fails at click
		// time rather than here.
		item.SetListener(delegate
		{
			onClick();
		});
		return item;
	}

	public virtual void ClearItems()
	{
		// Destroys every tracked row and empties the set, so later rows start from an empty list.
		Items.DestroyAllAndClear();
	}

	string IComponent.name => base.name;

	GameObject IComponent.gameObject => base.gameObject;

	bool IComponent.enabled
	{
		get => base.enabled;
		set => base.enabled = value;
	}

	bool IComponent.TryGetComponent<T>(out T component)
	{
		return base.TryGetComponent<T>(out component);
	}

	T IComponent.GetComponent<T>()
	{
		return base.GetComponent<T>();
	}

	T[] IComponent.GetComponents<T>()
	{
		return base.GetComponents<T>();
	}

	void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results)
	{
		base.GetComponentsInChildren<T>(includeInactive, results);
	}

	Transform IHasTransform.transform => base.transform;
}
