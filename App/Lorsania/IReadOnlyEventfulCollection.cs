/*
 * Watch-only contract that every eventful collection shares. Listeners hear of each added or
 * removed item and of whole-collection changes, and the Has properties let a caller check those
 * events by name, without touching the contents.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Lorsania
{
    /// <summary>
    /// A collection that can be watched but not changed through this interface.
    /// </summary>
    public interface IReadOnlyEventfulCollection<TItem> : IReadOnlyCollection<TItem>
    {
        event Action<TItem> OnItemAdded;
        event Action<TItem> OnItemRemoved;
        event Action OnCollectionModified;

        bool HasOnItemAdded { get; }
        bool HasOnItemRemoved { get; }
        bool HasOnCollectionModified { get; }

        bool Contains(TItem item);
        TItem[] ToArray();

        /// <summary>
        /// Each Add overload has a Remove overload with the same parameters, so handlers attached
        /// together can be detached together.
        /// </summary>
        void AddEvents(Action<TItem> onItemAdded, Action<TItem> onItemRemoved);
        void AddEvents(Action<TItem> onCollectionChanged);
        void RemoveEvents(Action<TItem> onItemAdded, Action<TItem> onItemRemoved);
        void RemoveEvents(Action<TItem> onCollectionChanged);
    }
}
