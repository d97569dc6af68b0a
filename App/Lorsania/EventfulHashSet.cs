/*
 * Specializes the eventful collection for HashSet<T> and adds the HashSet set operations. Most
 * mutating methods have two paths. When per-item listeners exist, they work element by element and
 * raise added or removed events. Otherwise they call the HashSet bulk method on Contents directly
 * and raise only the modified event, usually when Count changed.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Lorsania
{
    public class EventfulHashSet<T> : EventfulCollection<HashSet<T>, T>, IEventfulHashSet<T>
    {
        public EventfulHashSet()
        {
        }

        public EventfulHashSet(Action<T> onItemAdded, Action<T> onItemRemoved)
            : base(onItemAdded, onItemRemoved)
        {
        }


        /// <summary>
        /// Returns HashSet's struct enumerator directly; changing the set while iterating throws,
        /// as for any HashSet.
        /// </summary>
        public new HashSet<T>.Enumerator GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        public override bool SetContents(T item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            // Without per-item listeners no removed or added events are owed, so the set is
            // cleared and filled directly. A null item or any listener falls back to the base
            // logic.
            if (HasOnItemAdded || HasOnItemRemoved || item == null)
            {
                return base.SetContents(item);
            }
            else
            {
                if (Count == 1 && Contains(item))
                {
                    return false;
                }

                Contents.Clear();
                Contents.Add(item);
                InvokeCollectionModified();
                return true;
            }
        }

        public override bool SetContents(IEnumerable<T>? items, bool inOrder = false)
        {
            if (this.InvokeCollectionChangeBlocked())
            {
                return false;
            }

            // The fast path clears and unions directly, and returns true even when the new items
            // equal the old ones.
            if (HasOnItemAdded || HasOnItemRemoved || items.IsNullOrEmptyT())
            {
                return base.SetContents(items);
            }
            else
            {
                Contents.Clear();
                Contents.UnionWith(items);
                this.InvokeCollectionModified();
                return true;
            }
        }

        public override void RemoveWhere(Predicate<T> shouldRemoveItem)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            // Without per-item listeners, HashSet.RemoveWhere is used, and Count before and after
            // decides whether the modified event fires.
            if (HasOnItemAdded || HasOnItemRemoved)
            {
                base.RemoveWhere(shouldRemoveItem);
            }
            else
            {
                int oldCount = Contents.Count;
                Contents.RemoveWhere(shouldRemoveItem);
                if (oldCount != Contents.Count)
                {
                    InvokeCollectionModified();
                }
            }
        }

        public void UnionWith(IEnumerable<T> other)
        {
            if (this.InvokeCollectionChangeBlocked())
            {
                return;
            }

            // Only added listeners matter here, since a union cannot remove anything. HashSet.Add
            // returns false for elements already present, so those raise nothing.
            if (HasOnItemAdded)
            {
                bool modified = false;
                foreach (T ele in other)
                {
                    if (Contents.Add(ele))
                    {
                        InvokeItemAdded(ele);
                        modified = true;
                    }
                }

                if (modified)
                {
                    InvokeCollectionModified();
                }
            }
            else
            {
                int oldCount = this.Count;
                Contents.UnionWith(other);
                if (oldCount != this.Count)
                {
                    InvokeCollectionModified();
                }
            }
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            if (this.InvokeCollectionChangeBlocked())
            {
                return;
            }

            // Mirrors UnionWith for removals: each element whose Remove returns true counts as
            // actually removed and raises an event.
            if (HasOnItemRemoved)
            {
                bool modified = false;
                foreach (T ele in other)
                {
                    if (Contents.Remove(ele))
                    {
                        InvokeItemRemoved(ele);
                        modified = true;
                    }
                }
                if (modified)
                {
                    InvokeCollectionModified();
                }
            }
            else
            {
                int oldCount = this.Count;
                Contents.ExceptWith(other);
                if (oldCount != this.Count)
                {
                    InvokeCollectionModified();
                }
            }
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            if (this.InvokeCollectionChangeBlocked())
            {
                return;
            }

            // The per-item path toggles each element: present ones are removed and absent ones
            // added. Example: {a, b} with [b, c] removes b and adds c, giving {a, c}.
            if (HasOnItemAdded || HasOnItemRemoved)
            {
                bool modified = false;
                foreach (T ele in other)
                {
                    if (Contents.Remove(ele))
                    {
                        this.InvokeItemRemoved(ele);
                        modified = true;
                    }
                    else if (Contents.Add(ele))
                    {
                        this.InvokeItemAdded(ele);
                        modified = true;
                    }
                }
                if (modified)
                {
                    this.InvokeCollectionModified();
                }
            }
            else
            {
                // Raises modified without comparing counts.
                Contents.SymmetricExceptWith(other);
                this.InvokeCollectionModified();
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            // keep uses the same comparer as Contents, so membership agrees with the set's own
            // equality. Removal goes through RemoveWhere, which does the veto check and raises the
            // events. Example: {a, b, c} with [b, d] removes a and c.
            var keep = new HashSet<T>(other, Contents.Comparer);
            RemoveWhere(item => !keep.Contains(item));
        }

        /// <summary>
        /// This and the comparison methods below only read Contents and raise no events.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return Contents.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return Contents.IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return Contents.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return Contents.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            return Contents.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            return Contents.SetEquals(other);
        }
    }
}
