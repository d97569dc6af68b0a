/*
 * Content that lives in a tab. On Awake it asks the enclosing layout manager for a tab, passing
 * any close condition set beforehand. On destroy it raises OnDestroyed and removes that tab. Close
 * conditions go to the tab once it exists and are held locally until then. In the editor it fills
 * in its RectTransform and generates a random ID when none is set.
 */
using System;
using UnityEngine;

namespace WinDocky
{
	public class TabContent : MonoBehaviour, IHasIdentifier
	{
		/// <summary>
		/// This field is read only once, in Awake, when the tab is created. Later changes must go
		/// through SetCloseCondition to reach the tab.
		/// </summary>
		public Func<bool> TabCloseCondition;
		public Action<bool> OnMaximised { get; set; }
		public event Action OnDestroyed;
		[field: SerializeField] public RectTransform Transform { get; private set; }

		[field: SerializeField] public string Title { get; private set; }
		[field: SerializeField] public Sprite Sprite { get; private set; }
		[field: SerializeField] public string ID { get; private set; }
		[field: SerializeField] public bool DontSerialize { get; private set; }
		[field: SerializeField] public bool RootWindowOnly { get; private set; }

		public Vector2 MinSize { get => new Vector2(10f, 10f); }
		public Tab Tab { get; private set; }

		protected virtual void OnValidate()
		{
			if (Transform == null)
			{
				Transform = GetComponent<RectTransform>();
			}

			if (string.IsNullOrWhiteSpace(ID))
			{
				// A new GUID is made only when the ID is blank, so an existing ID stays stable
				// across validations.
				ID = Guid.NewGuid().ToString();
			}
		}

		protected virtual void Awake()
		{
			var layout = GetComponentInParent<LayoutManager>();
			Tab = layout.CreateTab(this, TabCloseCondition);
		}

		protected virtual void OnDestroy()
		{
			// OnDestroyed fires while Tab is still set, before the tab's GameObject is destroyed.
			OnDestroyed?.Invoke();

			if (Tab != null)
			{
				Destroy(Tab.gameObject);
				Tab = null;
			}
		}

		public void SetCloseCondition(Func<bool> condition)
		{
			if (Tab != null)
			{
				Tab.CanCloseCondition = condition;
			}
			else
			{
				TabCloseCondition = condition;
			}
		}

		public void ClearCloseCondition()
		{
			if (Tab != null)
			{
				Tab.CanCloseCondition = null;
			}
			else
			{
				TabCloseCondition = null;
			}
		}
	}
}
