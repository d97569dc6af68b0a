/*
 * Wraps an ICollection<TItem> and raises events whenever it changes. There are per-item added and
 * removed events, plus one collection-modified event for each public operation that really changed
 * the contents. Public methods such as Add, Remove, SetContents and Clear call the protected
 * *Internal methods, which change Contents and raise the per-item events. The public method then
 * raises OnCollectionModified once if anything changed. Mutating methods first ask
 * OnCollectionChangeBlocked and return false, or do nothing, when it vetoes the change. When no
 * per-item listener is attached, several paths skip the per-item work and detect a change by
 * comparing Count before and after.
 */
#nullable enable
#pragma warning disable 0067
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lorsania
{
    public partial class EventfulCollection<TCollection, TItem> : IEventfulCollection<TCollection, TItem>
        where TCollection : ICollection<TItem>, new()
    {
        /// <summary>
        /// Backing store, created through the new() constraint. Subclasses write to it directly on
        /// their fast paths, so any code that changes it has to raise the matching events itself.
        /// </summary>
        protected readonly TCollection Contents = new();

        public EventfulCollection()
        {
        }

        /// <summary>
        /// Subscribes both handlers at construction, the same as calling AddEvents after the
        /// default constructor.
        /// </summary>
        public EventfulCollection(Action<TItem> onItemAdded, Action<TItem> onItemRemoved)
        {
            this.AddEvents(onItemAdded, onItemRemoved);
        }

        public event Action<TItem> OnItemAdded;
        public event Action<TItem> OnItemRemoved;
        public event Action OnCollectionModified;
        /// <summary>
        /// Consulted by InvokeCollectionChangeBlocked before changes are made, so a handler can
        /// veto a change.
        /// </summary>
        public event RefFunc<bool> OnCollectionChangeBlocked;

        /// <summary>
        /// These flags let bulk methods choose between per-item paths that raise events and direct
        /// bulk writes to Contents.
        /// </summary>
        public bool HasOnItemAdded => OnItemAdded != null;
        public bool HasOnItemRemoved => OnItemRemoved != null;
        public bool HasOnCollectionModified => OnCollectionModified != null;

        protected void InvokeItemAdded(TItem item)
        {
            OnItemAdded?.Invoke(item);
        }


        protected void InvokeItemRemoved(TItem item)
        {
            OnItemRemoved?.Invoke(item);
        }

        /// <summary>
        /// Invokes the OnCollectionModified event if it has any listeners attached
        /// </summary>
        public void InvokeCollectionModified()
        {
            OnCollectionModified?.Invoke();
        }

        /// <summary>
        /// If the collection changes should be blocked, call this method to invoke the OnCollectionChangeBlocked event
        /// </summary>
        /// <returns> True if the collection changes should be blocked, false if they should be allowed</returns>
        public bool InvokeCollectionChangeBlocked()
        {
            // RefFuncExtensions.Invoke receives the event and false, and its result is returned
            // unchanged; callers treat true as a veto.
            return RefFuncExtensions.Invoke(this.OnCollectionChangeBlocked, false);
        }

        public void AddEvents(Action<TItem> onItemAdded, Action<TItem> onItemRemoved)
        {
            OnItemAdded += onItemAdded;
            OnItemRemoved += onItemRemoved;
        }

        /// <summary>
        /// Uses one handler for both additions and removals; RemoveEvents(Action&lt;TItem&gt;)
        /// detaches it from both again.
        /// </summary>
        public void AddEvents(Action<TItem> onCollectionChanged)
        {
            OnItemAdded += onCollectionChanged;
            OnItemRemoved += onCollectionChanged;
        }

        public void RemoveEvents(Action<TItem> onItemAdded, Action<TItem> onItemRemoved)
        {
            OnItemAdded -= onItemAdded;
            OnItemRemoved -= onItemRemoved;
        }

        public void RemoveEvents(Action<TItem> onCollectionChanged)
        {
            OnItemAdded -= onCollectionChanged;
            OnItemRemoved -= onCollectionChanged;
        }

        [Obsolete("This method is recommended for testing only")]
        public void LogEvents(string name)
        {
            // These handlers are lambdas, so RemoveEvents cannot detach them and they stay for the
            // collection's lifetime. Count is read when the event fires, which is after the change
            // has been applied.
            OnItemAdded += item => Log.Message($"{name} - {nameof(OnItemAdded)}: {item}\n - Count: {this.Count}");
            OnItemRemoved += item => Log.Message($"{name} - {nameof(OnItemRemoved)}: {item}\n - Count: {this.Count}");
            OnCollectionModified += () => Log.Message($"{name} - {nameof(OnCollectionModified)}: {Contents.DeepToString()}");
        }

        #region Read only methods

        /// <summary>
        /// The number of items in the collection
        /// </summary>
        public int Count => Contents.Count;

        /// <param name="item"></param> the item to check if the collection contains
        /// <returns> True if the collection contains the item, false otherwise</returns>
        public bool Contains(TItem item)
        {
            return Contents.Contains(item);
        }

        #endregion

        #region Add methods

        /// <summary>
        /// Adds one item without raising OnCollectionModified, leaving that to the caller. Success
        /// is judged by Count because ICollection&lt;T&gt;.Add returns void. For a HashSet already
        /// holding x, adding x keeps Count at 1, so no added event fires and false is returned; a
        /// List goes from 1 to 2 and reports true.
        /// </summary>
        protected bool AddInternal(TItem item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            int initialCount = Contents.Count;
            Contents.Add(item);
            if (initialCount != Contents.Count)
            {
                InvokeItemAdded(item);
                return true;
            }

            return false;
        }

        /// <param name="item"></param> the item to add
        /// <returns> True if the item was added, false otherwise</returns>
        public bool Add(TItem item)
        {
            // The veto is checked here and again inside AddInternal; either one returns false.
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            if (AddInternal(item))
            {
                InvokeCollectionModified();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The interface version discards the bool result.
        /// </summary>
        void ICollection<TItem>.Add(TItem item)
        {
            Add(item);
        }

        /// <summary>
        /// Adds a sequence without raising OnCollectionModified; a null sequence returns false.
        /// </summary>
        protected bool AddMultipleInternal(IEnumerable<TItem> add)
        {
            if (InvokeCollectionChangeBlocked() || add == null)
            {
                return false;
            }

            bool modified = false;
            // With added listeners attached, each element goes through AddInternal so every
            // addition raises its own event.
            if (HasOnItemAdded)
            {
                foreach (TItem ele in add)
                {
                    if (AddInternal(ele))
                    {
                        modified = true;
                    }
                }
            }
            else
            {
                // Without listeners, elements go straight into Contents and a change is detected
                // by Count. For example, adding [x, y] to a set already holding x raises Count by
                // one and returns true.
                int initialCount = Count;
                foreach (TItem ele in add)
                {
                    Contents.Add(ele);
                }

                return initialCount != Count;
            }

            return modified;
        }

        /// <summary>
        /// Replaces the contents with a single item. A null item means empty: the collection is
        /// cleared and true is returned, unless it was already empty.
        /// </summary>
        public virtual bool SetContents(TItem item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            if (item == null)
            {
                if (Count == 0)
                {
                    return false;
                }

                Clear();
                return true;
            }
            // The contents are already exactly that one item, so nothing changes and false is
            // returned.
            if (Count == 1 && Contains(item))
            {
                return false;
            }

            // Clears and adds through the internal methods so the per-item removed and added
            // events fire, followed by a single modified event.
            ClearInternal();
            AddInternal(item);
            InvokeCollectionModified();
            return true;
        }

        /// <summary>
        /// The cast selects the IEnumerable overload, with inOrder left false.
        /// </summary>
        public bool SetContents(params TItem[] items) => SetContents((IEnumerable<TItem>)items);

        /// <summary>
        /// Makes the contents equal to items. With inOrder true it clears and re-adds in sequence
        /// order. Otherwise it computes a difference and touches only the items that change.
        /// </summary>
        public virtual bool SetContents(IEnumerable<TItem> items, bool inOrder = false)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            // A null or empty input clears the collection; the result is false when it was already
            // empty or the change was blocked.
            if (items.IsNullOrEmptyT())
            {
                if (!ClearInternal())
                {
                    return false;
                }
                InvokeCollectionModified();
                return true;
            }

            bool modified = false;
            if (inOrder)
            {
                modified |= ClearInternal();
                modified |= AddMultipleInternal(items);
            }
            else
            {
                // Example: contents {a, b} and items {b, c} give toRemove = {a} and toAdd = {c}.
                // Only a is removed and c added, and b raises no events. Both sets are borrowed
                // from ObjectPool and released afterwards.
                var toRemove = ObjectPool.AcquireSet<TItem>();
                toRemove.UnionWith(Contents);
                toRemove.ExceptWith(items);
                var toAdd = ObjectPool.AcquireSet<TItem>();
                toAdd.UnionWith(items);
                toAdd.ExceptWith(Contents);
                modified |= RemoveMultipleInternal(toRemove);
                modified |= AddMultipleInternal(toAdd);
                ObjectPool.Release(toRemove);
                ObjectPool.Release(toAdd);
            }

            // Exactly one modified event is raised, and none when nothing changed.
            if (!modified)
            {
                return false;
            }

            InvokeCollectionModified();
            return true;
        }

        #endregion

        #region Remove methods

        /// <summary>
        /// Removes one item and raises the removed event, but not OnCollectionModified.
        /// </summary>
        protected bool RemoveInternal(TItem item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            if (Contents.Remove(item))
            {
                InvokeItemRemoved(item);
                return true;
            }

            return false;
        }

        /// <param name="item"></param> the item to remove
        /// <returns> True if the item was removed, false otherwise</returns>
        public bool Remove(TItem item)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            if (RemoveInternal(item))
            {
                InvokeCollectionModified();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Bulk removal without a modified event, mirroring AddMultipleInternal. It uses the
        /// per-item path when removed listeners exist, and otherwise removes directly and compares
        /// Count.
        /// </summary>
        protected bool RemoveMultipleInternal(IEnumerable<TItem> remove)
        {
            if (InvokeCollectionChangeBlocked() || remove == null)
            {
                return false;
            }

            if (HasOnItemRemoved)
            {
                bool modified = false;
                foreach (TItem ele in remove)
                {
                    if (RemoveInternal(ele))
                    {
                        modified = true;
                    }
                }

                return modified;
            }

            int initialCount = Count;
            foreach (TItem ele in remove)
            {
                Contents.Remove(ele);
            }

            return initialCount != Count;
        }

        /// <summary>
        /// Evaluates a given item in the contents which when true will remove the item
        /// </summary>
        /// <param name="shouldRemoveItem"></param> the method to evaluate if the item should be removed
        public virtual void RemoveWhere(Predicate<TItem> shouldRemoveItem)
        {
            // The veto check comes before RemoveWhereInternal, and the modified event fires only
            // when that call reports a change.
            if (InvokeCollectionChangeBlocked())
            {
                return;
            }

            if (RemoveWhereInternal(shouldRemoveItem))
            {
                InvokeCollectionModified();
            }
        }

        #endregion

        #region Clear methods

        /// <summary>
        /// Clears the collection
        /// </summary>
        public void Clear()
        {
            if (ClearInternal())
            {
                InvokeCollectionModified();
            }
        }

        /// <summary>
        /// Empties Contents and reports whether anything was removed; an empty or blocked
        /// collection returns false. Without removed listeners it clears in a single call.
        /// </summary>
        protected bool ClearInternal()
        {
            if (this.InvokeCollectionChangeBlocked())
            {
                return false;
            }

            if (Count == 0)
            {
                return false;
            }

            if (OnItemRemoved == null)
            {
                Contents.Clear();
                return true;
            }
            else
            {
                // Copies the elements into a pooled list first, because removing from Contents
                // while enumerating it would invalidate the enumerator. Each removal raises its
                // own event; a removal that fails is logged and skipped.
                var elements = ObjectPool.AcquireList<TItem>();
                elements.AddRange(Contents);
                foreach (TItem item in elements)
                {
                    if (Contents.Remove(item))
                    {
                        InvokeItemRemoved(item);
                    }
                    else
                    {
                        Log.Error($"Clear failed to remove item: {item}" +
                                  $"\nRemaining Contents = {Contents.DeepToString()}");
                    }
                }
                ObjectPool.Release(elements);
                return true;
            }
        }

        #endregion

        /// <summary>
        /// A LINQ snapshot copy, so later changes to the collection do not affect the returned
        /// array.
        /// </summary>
        public TItem[] ToArray() => Contents.ToArray();

        #region ICollection partial implementations

        /// <summary>
        /// Copies straight from the backing collection and raises no events.
        /// </summary>
        public void CopyTo(TItem[] array, int arrayIndex)
        {
            Contents.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The non-generic copy casts Contents to ICollection, which throws InvalidCastException
        /// for a TCollection that does not implement it.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection) Contents).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => null;
        bool ICollection<TItem>.IsReadOnly => false;

        #endregion
    }
}
