/*
 * A serialized array of name/item pairs, enumerable in order. Items can be looked up by index, by
 * name through a linear search, or through a name-to-item dictionary built on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NamedItem<T>
{
  public string name;
  public T item;
}

public class NamedItems<T> : IEnumerable<NamedItems<T>.NamedItem> where T : class
{
  [Serializable]
  public new class NamedItem : NamedItem<T>
  {
  }

  [SerializeField] NamedItem[] _items;
  Dictionary<string, T> _nameToItem;

  public int Count => _items?.Length ?? 0;

  /// <summary>
  /// Casting to uint turns a negative index into a large one, so out-of-range indices of either
  /// sign yield null.
  /// </summary>
  public NamedItem this[int index] => (uint) index < _items.Length ? _items[index] : null;

  public int IndexOf(string name) => Array.FindIndex(_items, item => item.name == name);

  public IEnumerator<NamedItem> GetEnumerator() => _items.AsEnumerable().GetEnumerator();

  IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

  public Dictionary<string, T> NameToItem =>
    _nameToItem ??= _items.ToDictionary(it => it.name, it => it.item);

  public bool TryGet(string name, out T value) => NameToItem.TryGetValue(name, out value);
  public NamedItems(params string[] names) => _items = Array.ConvertAll(names, name => new NamedItem { name = name });
}

[Serializable]
public class NamedImages : NamedItems<Texture>
{
  public NamedImages(params string[] names) : base(names)
  {
  }
}
