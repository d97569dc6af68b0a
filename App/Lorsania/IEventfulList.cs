/*
 * List form of the eventful collection, adding index-based read, write, insert and removal.
 */
#nullable enable
using System.Collections.Generic;

namespace Lorsania
{
    public interface IEventfulList<T> : IEventfulCollection<List<T>, T>, IReadOnlyEventfulList<T>
    {
        new T this[int index] { get; set; }

        void Insert(int index, T item);
        void RemoveAt(int index);
    }
}
