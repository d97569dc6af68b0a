/*
 * Shows a searchable, recycled list of ISelectable entries in a popup and reports the one the user
 * picks. SetItems sorts the selectables, wraps each in a SelectableMenuItemData and adds it to
 * Items. Changes to Items trigger DelayedFilter, and search changes trigger SetContent. Allows
 * defers each row to the search filter, and SetItem hands the filtered row data to its
 * SelectableMenuItemView.
 */
using System;
using System.Collections.Generic;
using Deets;
using UnityEngine;
using WinDocky;

public class ObjectSelectorMenu : RecyclingListDeets<SelectableMenuItemData>,IObjectSelectorMenu, IPopup
{
    private const string DefaultHeaderTitle = "Object Selector";
  
    public EventfulList<SelectableMenuItemData> Items { get; } = new EventfulList<SelectableMenuItemData>();
    public EventfulValue<WordFilter> WordFilter { get; } = new EventfulValue<WordFilter>(new WordFilter(string.Empty));
    [field: SerializeField] public PopupContent PopupContent { get; private set; }
    [field: SerializeField] public MenuSearchFilter SearchFilter { get; private set; }
    protected virtual void Awake()
    {
        Items.OnCollectionModified += DelayedFilter;
        SearchFilter.Filter.OnValueChanged += SetContent;
        
        // WordFilter follows SearchFilter.Filter until OnDestroy unbinds it.
        this.WordFilter.Bind(SearchFilter.Filter);
    }
    protected virtual void OnDestroy()
    {
        Items.OnCollectionModified -= DelayedFilter;
        // The item data created in SetItems is disposed here, together with the list.
        Items.DisposeAllAndClear();
        SearchFilter.Filter.OnValueChanged -= SetContent;
        
        this.WordFilter.UnBind(SearchFilter.Filter);
    }
    private void SetContent()
    {
        this.SetContent(Items);
    }
    protected override bool Allows(SelectableMenuItemData itemData)
    {
        return this.SearchFilter.Allows(itemData, true);
    }
    
    public void SetItems(string pickerTitle, ISelectable currentSelectable, IEnumerable<ISelectable> selectables, TextureFieldData defaultTexture, Action<ISelectable> onSelected)
    {
        this.PopupContent.SetTitle(string.IsNullOrEmpty(pickerTitle) ? DefaultHeaderTitle : pickerTitle);

        using (var menuSelectables = PooledList<ISelectable>.Acquire())
        {
            menuSelectables.AddRange(selectables);
            // Orders by SortOverride, then by name ignoring case. With equal overrides, "beta"
            // follows "Alpha"; a lower override comes first whatever the name.
            menuSelectables.Sort((a, b) =>
            {
                var result = a.SortOverride.CompareTo(b.SortOverride);
                
                if (result != 0)
                {
                    return result;
                }
                
                return string.Compare(a.SelectableName, b.SelectableName, StringComparison.OrdinalIgnoreCase);
            });
            
            foreach (var selectable in menuSelectables)
            {
                IThumbnail thumbnail = null;

                if (selectable is ICollectionViewItemData itemData)
                {
                    thumbnail = itemData.Thumbnail;
                }

                string[] searchTags = null;

                if (selectable is IHasTags hasTags)
                {
                    searchTags = hasTags.SearchTags;
                }

                // The current entry is flagged by reference comparison with currentSelectable.
                var menuItemData = new SelectableMenuItemData(
                    thumbnail,
                    selectable.SelectableName,
                    null,
                    selectable,
                    selectable == currentSelectable,
                    searchTags);

                // Only items without a thumbnail of their own fall back to defaultTexture. The
                // fallback is tinted with the shape colour when the selectable is IShapeData.
                if (thumbnail == null && defaultTexture != null)
                {
                    menuItemData.InitialiseThumbnail(defaultTexture);

                    if (selectable is IShapeData shapeData)
                    {
                        menuItemData.Colour.Value = shapeData.Color.ToColor();
                    }
                }

                // Each handler captures its own selectable, reports it to onSelected and then
                // closes the popup.
                menuItemData.OnClick += _ =>
                {
                    onSelected.Invoke(selectable);
                    this.Close();
                };

                Items.Add(menuItemData);
            }

            // A single SetContent call after the loop refreshes the list once, with every new item
            // included.
            SetContent();
        }
    }
    protected override void SetItem(RecyclingListViewItem item, int rowIndex)
    {
        base.SetItem(item,rowIndex);
        
        var itemData = FilteredItems[rowIndex];
        
        itemData.InitialiseThumbnail(null);
        
        item.GetComponent<SelectableMenuItemView>().Data = itemData;
    }
    public void Close()
    {
        PopupContent.Window.Close();
    }
    GameObject IPopup.gameObject => gameObject;
}
