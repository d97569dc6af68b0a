#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lorsania
{
    public partial class EventfulCollection<TCollection, TItem>
    {
        public IEnumerator<TItem> GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        /// <summary>
        /// Adds the items, raising item-added for each new one and collection-modified once.
        /// </summary>
        public bool AddRange(IEnumerable<TItem> items)
        {
            if (!AddMultipleInternal(items))
            {
                return false;
            }

            InvokeCollectionModified();
            return true;
        }

        /// <summary>
        /// Removes every matching item, raising item-removed for each. Collection-modified is left to
        /// the caller.
        /// </summary>
        protected bool RemoveWhereInternal(Predicate<TItem> shouldRemoveItem)
        {
            var toRemove = ObjectPool.AcquireList<TItem>();
            foreach (var item in Contents)
            {
                if (shouldRemoveItem(item))
                {
                    toRemove.Add(item);
                }
            }
            var modified = RemoveMultipleInternal(toRemove);
            ObjectPool.Release(toRemove);
            return modified;
        }
    }
}
