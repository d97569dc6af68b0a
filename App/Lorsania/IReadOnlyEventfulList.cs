/*
 * Watch-only list view adding index access and item position lookup.
 */
#nullable enable
using System.Collections.Generic;

namespace Lorsania
{
    public interface IReadOnlyEventfulList<T> : IReadOnlyEventfulCollection<T>, IReadOnlyList<T>
    {
        int IndexOf(T item);
    }
}
