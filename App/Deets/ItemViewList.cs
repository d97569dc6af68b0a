/*
 * Fills ItemParent with one pooled ItemView per item, copied from ItemTemplate, and acts as
 * manager for every view so they take prefabs from its FieldViewList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Deets
{
    public class ItemViewList : MonoBehaviour, IItemViewManager
    {
        [field: SerializeField] public FieldViewList FieldViewList { get; private set; }
        [field: SerializeField] public Transform ItemParent { get; private set; }
        [field: SerializeField] public ItemView ItemTemplate { get; private set; }

        public void SetContent<T>(IEnumerable<T> items)
            where T : IItemData
        {
            ItemViews.Prefab = ItemTemplate;
            
            var index = 0;
            
            foreach (var item in items)
            {
                ItemViews.GetOrAcquire(index, ItemParent).Set(this, item);
                index++;
            }

            // index now equals the item count, for example 3 after three items, and is passed to
            // ReleaseExcess.
            ItemViews.ReleaseExcess(index);
        }

        private readonly ActivePrefabPool<ItemView> ItemViews = new ActivePrefabPool<ItemView>();
    }
}
