/*
 * Collects the inspector item data gathered for one set of targets, keeping at most one
 * EventfulValue per item type through the GetOrCreate lookups. Items can be sorted by panel
 * priority, enumerated, and disposed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class InspectorData : IEnumerable<IEventfulValue>, IDisposable
{
    public readonly IReadOnlyList<object> Targets;

    private readonly List<IEventfulValue> Data = new List<IEventfulValue>();

    public int Count => Data.Count;

    public InspectorData(List<object> targets)
    {
        // Targets is a copy, so later changes to the caller's list do not reach it.
        Targets = new List<object>(targets);
    }

    public EventfulValue<T> GetOrCreate<T>() where T : IInspectorItemData, new()
    {
        foreach (var boxedValue in Data)
        {
            if (boxedValue is EventfulValue<T> boxed)
            {
                return boxed;
            }
        }

        var item = new EventfulValue<T>(new T());
        Data.Add(item);
        return item;
    }

    public EventfulValue<T> GetOrCreate<T>(out bool createdNew) where T : IInspectorItemData, new()
    {
        if (TryGet<T>(out var item))
        {
            createdNew = false;
            return item;
        }

        item = new EventfulValue<T>(new T());
        Data.Add(item);
        createdNew = true;
        return item;
    }

    /// <summary>If the value is already set or found, createdNew is false.<br/>Else it's updated to contain the new item</summary>
    public void GetOrCreate<T>(ref EventfulValue<T> value, out bool createdNew) where T : IInspectorItemData, new()
    {
        // A non-null value passed in is kept as is without looking in the list; otherwise a stored
        // item of type T is taken if present.
        if (value != null || TryGet(out value))
        {
            createdNew = false;
            return;
        }

        value = new EventfulValue<T>(new T());
        Data.Add(value);
        createdNew = true;
    }

    public bool TryGet<T>(out EventfulValue<T> item) where T : IInspectorItemData
    {
        foreach (var boxedValue in Data)
        {
            if (boxedValue is EventfulValue<T> boxed)
            {
                item = boxed;
                return true;
            }
        }

        item = null;
        return false;
    }

    public void Sort()
    {
        // The casts hold because each stored item is created by GetOrCreate with an
        // IInspectorItemData type.
        Data.Sort((a, b) => IInspectorItemData.ComparePriority((IInspectorItemData)a.Value, (IInspectorItemData)b.Value));
    }

    /// <summary>
    /// Returning the list's struct enumerator lets foreach over this class run without boxing an
    /// enumerator.
    /// </summary>
    public List<IEventfulValue>.Enumerator GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    IEnumerator<IEventfulValue> IEnumerable<IEventfulValue>.GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    public void Dispose()
    {
        foreach (var item in Data)
        {
            if (item.Value is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        // Clearing after disposal means a second Dispose finds nothing to dispose again.
        Data.Clear();
    }
}
