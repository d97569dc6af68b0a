/*
 * Set form of the eventful collection, also exposing the standard ISet operations.
 */
#nullable enable
using System.Collections.Generic;

namespace Lorsania
{
    public interface IEventfulHashSet<T> : IEventfulCollection<HashSet<T>, T>, IReadOnlyEventfulHashSet<T>, ISet<T>
    {
        new bool Add(T item);
    }
}
