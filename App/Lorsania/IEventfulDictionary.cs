/*
 * Dictionary form of the eventful collection: its items are key-value pairs, and keyed add, remove
 * and indexer members sit alongside.
 */
#nullable enable
using System.Collections.Generic;

namespace Lorsania
{
    public interface IEventfulDictionary<TKey, TValue> : IEventfulCollection<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>, IReadOnlyEventfulDictionary<TKey, TValue>
        where TKey : notnull
    {
        new TValue this[TKey key] { get; set; }

        void Add(TKey key, TValue value);
        bool Remove(TKey key);
    }
}
