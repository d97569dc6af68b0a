/*
 * Manages one list of condition rows. The add button raises OnAddItem so a listener can create the
 * row, and AddItem clones the template under ContentRect and tracks it. RemoveItem and Clear
 * destroy rows and drop them from the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchSetEditorGroup : MonoBehaviour, ISearchSetEditorGroup
{
  [field: SerializeField] public Transform ContentRect { get; private set; }
  [field: SerializeField] public SearchSetEditorItem ItemTemplate { get; private set; }
  [field: SerializeField] public Button AddItemButton { get; private set; }

  private void Awake()
  {
    AddItemButton.onClick.AddListener(() => OnAddItem(this));
  }

  ISearchSetEditorItem ISearchSetEditorGroup.AddItem(bool canEdit)
  {
    return AddItem(canEdit);
  }

  public SearchSetEditorItem AddItem(bool canEdit)
  {
    SearchSetEditorItem newProperty = Instantiate(ItemTemplate, ContentRect);
    // Moves the new row to the top, so the newest row is listed first.
    newProperty.transform.SetSiblingIndex(0);
    newProperty.CanEdit = canEdit;
    Items.Add(newProperty);
    return newProperty;
  }

  void ISearchSetEditorGroup.RemoveItem(ISearchSetEditorItem item)
  {
    RemoveItem(item as SearchSetEditorItem);
  }

  public void RemoveItem(SearchSetEditorItem item)
  {
    Items.Remove(item);
    Destroy(item.gameObject);
  }

  public void Clear()
  {
    Items.DestroyAllAndClear();
  }

  public event Action<ISearchSetEditorGroup> OnAddItem = delegate { };

  private readonly List<SearchSetEditorItem> Items = new List<SearchSetEditorItem>();
}
