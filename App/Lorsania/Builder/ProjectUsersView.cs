/*
 * Shows a list of user row data in a recycling list view and binds each visible row to the entry
 * at its index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorsania.Builder
{
	public class ProjectUsersView : MonoBehaviour, IProjectUsersView
	{
		[field: SerializeField]
		public RecyclingListView ListView { get; private set; }

		private readonly List<ProjectUserItemData> Items = new List<ProjectUserItemData>();

		protected virtual void Awake()
		{
			ListView.ItemCallback = UpdateItems;
		}

		public virtual void OnEnable()
		{
			DelayedRefresh();
		}

		public void AddItem(ProjectUserItemData data)
		{
			// Duplicates are rejected by reference, and adding does not refresh, so new rows
			// appear on the next enable or ClearView.
			if (Items.Contains(data))
				return;
			Items.Add(data);
		}

		#region Lists

		private void DelayedRefresh()
		{
			DelayCall.AddUnique(Refresh);
		}

		private void Refresh()
		{
			ListView.RowCount = Items.Count;
			ListView.Refresh();
		}

		private void UpdateItems(RecyclingListViewItem item, int index)
		{
			var itemData = Items[index];
			(item as ProjectUsersViewItem).Set(itemData);
		}
		#endregion Lists

		public void ClearView()
		{
			Items.Clear();
			DelayedRefresh();
		}
	}
}
