/*
 * A scene-wide registry of tab content instances keyed by ID, reached through the static Instance.
 * Subclasses decide how an ID becomes an instance. InstantiateContent registers each new instance,
 * announces it through OnInstanceCreatedOrDestroyed, and unregisters it when it is destroyed.
 * Callers get an existing instance or create one, optionally wrapped in layout-change
 * notifications. Toggles can subscribe and be told at once if their content already exists. The
 * early execution order sets Instance before Awake runs on scripts with the default order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
	[DefaultExecutionOrder(-10000)]
	public abstract class TabContentManager : MonoBehaviour
	{
		private readonly Dictionary<string, TabContent> IdToInstance = new();
		public static TabContentManager Instance { get; private set; }

		protected virtual void Awake()
		{
			if (Instance != null)
			{
				// A second manager logs an error and leaves the first one as Instance.
				Debug.LogError("Multiple TabContentManagers in scene", this);
				return;
			}

			Instance = this;
		}

		protected virtual void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public event Action<TabContent, bool> OnInstanceCreatedOrDestroyed;
		protected abstract bool CreateContentInstance(string id, Transform parent, out TabContent content);

		protected TabContent InstantiateContent(TabContent prefab, Transform parent)
		{
			var content = Instantiate(prefab, parent);
			// Gives the clone the prefab's name instead of the suffixed name Unity assigns.
			content.name = prefab.name;
			RegisterInstance(content);
			return content;
		}

		private void RegisterInstance(TabContent content)
		{
			// A new instance with the same ID replaces the earlier entry.
			IdToInstance[content.ID] = content;

			content.OnDestroyed += () =>
			{
				// The entry is removed only if it still points at this instance, so destroying a
				// replaced instance does not unregister its replacement.
				if (IdToInstance.TryGetValue(content.ID, out var current) && ReferenceEquals(current, content))
				{
					IdToInstance.Remove(content.ID);
				}
				OnInstanceCreatedOrDestroyed?.Invoke(content, false);
			};

			OnInstanceCreatedOrDestroyed?.Invoke(content, true);
		}

		public void RegisterOnInstanceCreatedOrDestroyedAndTryInvoke(string id, Action<TabContent, bool> action)
		{
			OnInstanceCreatedOrDestroyed += action;

			// Subscribing before the lookup means the caller sees instances created both before
			// and after this call.
			if (TryGetExistingContentInstance(id, out var content))
			{
				action(content, true);
			}
		}

		public bool TryGetExistingContentInstance(string id, out TabContent content)
		{
			if (IdToInstance.TryGetValue(id, out content) && content != null)
			{
				// An instance counts as existing if it is itself inactive or is active in the
				// hierarchy. One that is active itself but sits under an inactive parent is
				// treated as absent.
				if (!content.gameObject.activeSelf || content.gameObject.activeInHierarchy)
				{
					return true;
				}
			}
			content = null;
			return false;
		}

		public bool GetOrCreateContentInstance(string id, Transform parent, bool layoutChangedEvents, out TabContent content)
		{
			if (layoutChangedEvents)
			{
				LayoutManager.BeforeLayoutChanged();
			}

			// An existing instance is returned without creating another, so repeated requests for
			// an ID share one instance.
			if (TryGetExistingContentInstance(id, out content))
			{
				if (layoutChangedEvents)
				{
					LayoutManager.AfterLayoutChanged();
				}

				return true;
			}

			if (!CreateContentInstance(id, parent, out content))
			{
				return false;
			}

			if (layoutChangedEvents)
			{
				LayoutManager.AfterLayoutChanged();
			}

			return true;
		}

		public bool GetOrCreateContentInstance(string id, out TabContent content)
		{
			return GetOrCreateContentInstance(id, transform, true, out content);
		}

		public bool GetOrCreateContentInstanceAndFocus(string id, out TabContent content)
		{
			if (!GetOrCreateContentInstance(id, transform, true, out content))
			{
				return false;
			}

			// Focuses the tab that TabContent creates for itself in Awake.
			content.Tab.Focus();

			return true;
		}

		public virtual string ContentIdToTitle(string id)
		{
			// Only live registered instances are consulted; an ID without one is returned as its
			// own title.
			if (!IdToInstance.TryGetValue(id, out var content))
			{
				return id;
			}

			return content.Title;
		}
	}
}
