/*
 * Watch-only dictionary view whose watched items are the pairs, with keyed lookup; TryGetValue's
 * out value is nullable.
 */
#nullable enable
using System.Collections.Generic;

namespace Lorsania
{
    public interface IReadOnlyEventfulDictionary<TKey, TValue> : IReadOnlyEventfulCollection<KeyValuePair<TKey, TValue>>
        where TKey : notnull
    {
        TValue this[TKey key] { get; }
        ICollection<TKey> Keys { get; }
        ICollection<TValue> Values { get; }

        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue? value);
    }
}
