/*
 * Specializes the eventful collection for List<T>, adding index-based insert, removal, move and
 * assignment. Each is guarded by the veto check and raises its per-item events followed by one
 * modified event.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lorsania
{
    public class EventfulList<T> : EventfulCollection<List<T>, T>, IEventfulList<T>
    {
        public EventfulList()
        {
        }

        public EventfulList(Action<T> onItemAdded, Action<T> onItemRemoved)
            : base(onItemAdded, onItemRemoved)
        {
        }

        public new List<T>.Enumerator GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return Contents.IndexOf(item);
        }

        public int FindIndex(Predicate<T> match)
        {
            return Contents.FindIndex(match);
        }

        /// <summary>
        /// Moves an item to another index. The item stays in the list, so only the
        /// collection-modified event is raised.
        /// </summary>
        public void MoveFromTo(int fromIndex, int toIndex)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            // toIndex refers to the list after the removal. Example: [a, b, c] moving 0 to 2 gives
            // [b, c] and then [b, c, a]. No added or removed events fire.
            var item = Contents[fromIndex];
            Contents.RemoveAt(fromIndex);
            Contents.Insert(toIndex, item);
            InvokeCollectionModified();
        }

        public void Insert(int index, T item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            // Unlike AddInternal, no Count comparison is made, because inserting into a list
            // always adds an element.
            Contents.Insert(index, item);
            InvokeItemAdded(item);
            InvokeCollectionModified();
        }

        public void RemoveAt(int index)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            // The item is read before removal so the removed event can carry it.
            var item = Contents[index];
            Contents.RemoveAt(index);
            InvokeItemRemoved(item);
            InvokeCollectionModified();
        }

        public override void RemoveWhere(Predicate<T> shouldRemoveItem)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            // Runs backwards so that RemoveAt only shifts elements already visited. The modified
            // event fires even when nothing matched.
            for (int i = Contents.Count - 1; i >= 0; i--)
            {
                if (shouldRemoveItem(Contents[i]))
                {
                    var item = Contents[i];
                    Contents.RemoveAt(i);
                    InvokeItemRemoved(item);
                }
            }
            InvokeCollectionModified();
        }

        public T this[int index]
        {
            get => Contents[index];
            set
            {
                if (InvokeCollectionChangeBlocked())
                {
                    return;
                }

                // Assignment raises removed for the old value and then added for the new one,
                // after the store.
                var oldValue = Contents[index];
                Contents[index] = value;
                InvokeItemRemoved(oldValue);
                InvokeItemAdded(value);
                InvokeCollectionModified();
            }
        }

        /// <summary>
        /// Calls to this method are left out of the build unless UNITY_ASSERTIONS is defined.
        /// </summary>
        [Conditional("UNITY_ASSERTIONS")]
        public void AddUniquenessAssertionEvents(string name)
        {
        }
    }
}
