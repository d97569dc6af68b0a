/*
 * A read-only observable value, typed and untyped, backed by a base selection.
 */
using Deets;

public interface ISelectedProxy<T> : IReadOnlyEventfulValue<T>, IReadOnlyEventfulValue
{
    ISelection Base { get; }
}
