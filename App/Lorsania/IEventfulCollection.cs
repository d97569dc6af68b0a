#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lorsania
{
    /// <summary>
    /// A collection that raises events as items are added and removed, and whose changes listeners
    /// can block.
    /// </summary>
    public interface IEventfulCollection<TCollection, TItem> : IReadOnlyEventfulCollection<TItem>, ICollection<TItem>, ICollection
        where TCollection : ICollection<TItem>, new()
    {
        event RefFunc<bool> OnCollectionChangeBlocked;

        new int Count { get; }
        new bool Contains(TItem item);
        new bool Add(TItem item);
        new bool Remove(TItem item);
        new void Clear();

        bool SetContents(TItem item);
        bool SetContents(IEnumerable<TItem> items, bool inOrder = false);
        void RemoveWhere(Predicate<TItem> shouldRemoveItem);

        void InvokeCollectionModified();
        bool InvokeCollectionChangeBlocked();
    }
}
