/*
 * Sets Value to the one T shared by the whole selection, recomputing it after every collection
 * change. Value is default when the selection is empty, when any item yields no T, or when items
 * yield different T instances.
 */
using System;

public class SelectedProxy<T> : EventfulValue<T>, ISelectedProxy<T>, IDisposable
    where T : class
{
    public ISelection Base { get; }

    public SelectedProxy(ISelection selection)
    {
        Base = selection;
        Base.OnCollectionModified += OnCollectionModified;
    }

    public virtual void Dispose()
    {
        Base.OnCollectionModified -= OnCollectionModified;
    }

    /// <summary>
    /// Example: items A and B that both yield X give X. If A yields X and B yields Y, the result is
    /// null. A third item yielding nothing also gives null.
    /// </summary>
    void OnCollectionModified()
    {
        var item = default(T);
        foreach (var selectable in Base)
        {
            if (!selectable.TryGetProxy<T>(out var other))
            {
                item = default;
                break;
            }
            // == is reference equality here because T is a class, so two equal but distinct
            // objects count as different.
            if (item == default || item == other)
            {
                item = other;
                continue;
            }
            item = default;
            break;
        }
        Value = item;
    }
}
