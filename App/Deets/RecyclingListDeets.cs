/*
 * Drives a recycling list view from a filtered copy of the items. SetContent replaces AllItems and
 * schedules Filter through DelayCall.AddUnique rather than running it at once. Filter copies the
 * items Allows accepts into FilteredItems, raises OnItemsFiltered and refreshes. Refresh sets the
 * row count and binds rows through SetItem, which passes the row's item to the row's item view
 * with this object as manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Deets
{
    /// <summary>
    /// Non-generic form for lists of any item data.
    /// </summary>
    public class RecyclingListDeets : RecyclingListDeets<IItemData> { }
    
    public class RecyclingListDeets<TItemData> : MonoBehaviour, IItemViewManager
        where TItemData : IItemData
    {
        /// <summary>
        /// Starts with an empty handler, so the event has a subscriber even when none is added.
        /// </summary>
        public event Action<IReadOnlyList<TItemData>> OnItemsFiltered = items => { };

        protected readonly List<TItemData> AllItems = new List<TItemData>();
        protected readonly List<TItemData> FilteredItems = new List<TItemData>();

        [field: SerializeField] public FieldViewList FieldViewList { get; private set; }
        [field: SerializeField] public RecyclingListView RecyclingListView { get; private set; }
        
        public void SetContent(IEnumerable<TItemData> items)
        {
            AllItems.Clear();
            AllItems.AddRange(items);
            DelayedFilter();
        }

        /// <summary>
        /// Subclasses override this to hide items; the default keeps all.
        /// </summary>
        protected virtual bool Allows(TItemData itemData) => true;
        
        protected virtual void SetItem(RecyclingListViewItem item, int rowIndex)
        {
            var itemView = item.GetComponent<IItemView>();
            itemView.Set(this, FilteredItems[rowIndex]);
        }

        protected void DelayedFilter() => DelayCall.AddUnique(Filter);
        
        protected void DelayedRefresh() => DelayCall.AddUnique(Refresh);

        private void Filter()
        {
            FilteredItems.Clear();
            foreach (var item in AllItems)
            {
                if (Allows(item))
                    FilteredItems.Add(item);
            }

            OnItemsFiltered?.Invoke(FilteredItems);

            Refresh();
        }

        private void Refresh()
        {
            if (RecyclingListView == null)
                return;
            
            // Only set when empty, so a callback assigned elsewhere is kept.
            if (RecyclingListView.ItemCallback == null)
                RecyclingListView.ItemCallback = SetItem;

            // The row count comes from FilteredItems because SetItem indexes that list by row.
            RecyclingListView.RowCount = FilteredItems.Count;
            RecyclingListView.Refresh(0, FilteredItems.Count);
        }
    }
}
