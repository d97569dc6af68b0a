/*
 * Keeps keys and values in two parallel lists, sorted ascending by key with the default comparer,
 * and allows equal keys. New entries go after any run of equal keys, so each run stays in
 * insertion order. IndexOf scans that run backwards to find the latest matching pair.
 */
using System.Collections;
using System.Collections.Generic;

public class SortedListWithDuplicates<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    public int Count => Keys.Count;
    public int Capacity { get { return Keys.Capacity; } set { Keys.Capacity = value; Values.Capacity = value; } }

    private readonly List<TKey> Keys = new();
    private readonly List<TValue> Values = new();

    public TKey GetKey(int index) => Keys[index];
    public TValue GetValue(int index) => Values[index];

    public List<TKey>.Enumerator GetKeyEnumerator() => Keys.GetEnumerator();
    public List<TValue>.Enumerator GetValueEnumerator() => Values.GetEnumerator();

    private int GetInsertionIndex(TKey key)
    {
        // BinarySearch may land anywhere inside a run of equal keys, and the loop steps past the
        // rest of the run. Example: with keys [1,2,2,3], key 2 yields index 3, while key 4 misses
        // and ~index gives 4.
        int index = Keys.BinarySearch(key);
        if (index < 0)
        {
            return ~index;
        }

        do
        {
            index++;
        } while (index < Keys.Count && Equals(Keys[index], key));
        return index;
    }

    public static bool Equals(TKey a, TKey b) => EqualityComparer<TKey>.Default.Equals(a, b);
    public static bool Equals(TValue a, TValue b) => EqualityComparer<TValue>.Default.Equals(a, b);

    public void Add(TKey key, TValue value)
    {
        int index = GetInsertionIndex(key);
        Keys.Insert(index, key);
        Values.Insert(index, value);
    }

    public bool Remove(TKey key, TValue value)
    {
        int index = IndexOf(key, value);
        if (index < 0) return false;

        Keys.RemoveAt(index);
        Values.RemoveAt(index);
        return true;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        for (int i = 0; i < Keys.Count; i++)
        {
            yield return new(Keys[i], Values[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool ContainsKey(TKey key) => Keys.BinarySearch(key) >= 0;
    public bool ContainsValue(TValue value) => Values.Contains(value);

    public int IndexOf(TKey key, TValue value)
    {
        int index = GetInsertionIndex(key);
        // Starts just past the run of equal keys and walks back while keys match, so with keys
        // [1,2,2] and key 2 it checks index 2, then 1.
        while (--index >= 0 && Equals(Keys[index], key))
        {
            if (Equals(Values[index], value))
            {
                return index;
            }
        }
        return -1;
    }
}
