/*
 * Adapts the eventful collection to Dictionary<TKey, TValue>, whose items are key-value pairs. It
 * adds key-based lookup, removal and an indexer, and these raise the same per-item and modified
 * events as the base collection.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Lorsania
{
    public class EventfulDictionary<TKey, TValue> : EventfulCollection<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>, IEventfulDictionary<TKey, TValue>
        where TKey : notnull
    {
        public EventfulDictionary()
        {
        }

        public EventfulDictionary(
            Action<KeyValuePair<TKey, TValue>> onItemAdded, Action<KeyValuePair<TKey, TValue>> onItemRemoved)
            : base(onItemAdded, onItemRemoved)
        {
        }

        public new Dictionary<TKey, TValue>.Enumerator GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        /// <summary>
        /// Goes through the collection's Add. Dictionary's ICollection add throws on an existing
        /// key instead of returning false.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool ContainsKey(TKey key)
        {
            return Contents.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            if (InvokeCollectionChangeBlocked())
            {
                return false;
            }

            // Remove with an out value recovers the stored value, so the removed event carries the
            // full pair.
            if (Contents.Remove(key, out var value))
            {
                InvokeItemRemoved(new KeyValuePair<TKey, TValue>(key, value));
                InvokeCollectionModified();
                return true;
            }

            return false;
        }

        public bool TryGetValue(TKey key, out TValue? value)
        {
            return Contents.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get => Contents[key];
            set
            {
                if (InvokeCollectionChangeBlocked())
                {
                    return;
                }

                // Replacing a key raises removed for the old pair and then added for the new one,
                // both after the store. Example: key k holding 1 and set to 2 raises removed (k,
                // 1), then added (k, 2), then modified.
                if (Contents.TryGetValue(key, out var old))
                {
                    Contents[key] = value;
                    InvokeItemRemoved(new KeyValuePair<TKey, TValue>(key, old));
                }
                else
                {
                    Contents[key] = value;
                }
                InvokeItemAdded(new KeyValuePair<TKey, TValue>(key, value));
                InvokeCollectionModified();
            }
        }

        /// <summary>
        /// Live views of the backing dictionary; they raise no events.
        /// </summary>
        public ICollection<TKey> Keys => Contents.Keys;
        public ICollection<TValue> Values => Contents.Values;
    }
}
