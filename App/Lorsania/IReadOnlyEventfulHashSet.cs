/*
 * Watch-only set view; it adds no members beyond the base collection.
 */
#nullable enable
namespace Lorsania
{
    public interface IReadOnlyEventfulHashSet<T> : IReadOnlyEventfulCollection<T>
    {
    }
}
