/*
 * Drives a recycling list of menu items from the shared model. Awake subscribes to the model's
 * lists and values and pushes their current values into the child controls. It then builds the
 * actions, filters, sorters and rows, and loads the saved size and layout preferences; OnDestroy
 * removes the same subscriptions. Changes to the toggle, search text, dropdowns or sort order
 * request a delayed refilter. Each filter pass runs Allows on the items, then the filtered rows
 * are sorted and the dropdowns publish the values they collected. The class also answers
 * range-selection requests and scrolls to requested items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Deets;

public class SelectableMenuDeets : RecyclingListDeets<SelectableMenuItemData>
{
    private const float _minListItemSize = 30f;
    private const float _maxListItemSize = 50f;

    [field: SerializeField] public TextureFieldData DefaultTexture { get; private set; }
    [field: SerializeField] public MenuUISize MenuUISize { get; private set; }
    [field: SerializeField] public MenuGridListMode GridListMode { get; private set; }
    [field: SerializeField] public MenuActions Actions { get; private set; }
    [field: SerializeField] public MenuToggleFilters ToggleFilters { get; private set; }
    [field: SerializeField] public MenuSearchFilter SearchFilter { get; private set; }
    [field: SerializeField] public MenuDropdownFilters DropdownFilters { get; private set; }
    [field: SerializeField] public MenuSortComparers SortComparers { get; private set; }
    [field: SerializeField] public GameObject Loader { get; private set; }
    [field: SerializeField] public PointerHandler BackingPanel { get; private set; }
    [field: SerializeField] public TMP_Text NoContentMessage { get; private set; }
    [field: SerializeField] public SelectableMenuItemView TemplateItem { get; private set; }

    [Inject] public ISelection Selection { get; set; }
    [Inject] public ISelectableMenuData Model { get; set; }

    private RectTransform _templateRect;

    public SelectableMenuDeets() : base()
    {
        // Hooked in the constructor so the handler is in place before any filtering; it is removed
        // in OnDestroy.
        OnItemsFiltered += SortAndUpdateDropdownFilters;
    }

    protected virtual void Awake()
    {
        _templateRect = TemplateItem.GetComponent<RectTransform>();

        Selection.OnCollectionModified += DelayedRefresh;
        Model.TryGetSelectionRangeEvent += TryGetSelectionRange;

        Model.Actions.OnCollectionModified += SetActions;
        Model.Toggles.OnCollectionModified += SetToggleFilters;
        Model.Dropdowns.OnCollectionModified += SetDropdownFilters;
        Model.Sorters.OnCollectionModified += SetSortComparers;
        Model.Items.OnCollectionModified += SetData;

        Model.IsLoading.OnValueChangedTo += SetLoaderActive;
        Model.IsWordFilterEnabled.OnValueChangedTo += SetWordFilterActive;
        Model.SupportsGridListMode.OnValueChangedTo += SetGridListModeActive;
        Model.SupportsUIResize.OnValueChangedTo += SetUIResizeModeActive;

        Model.WordFilter.Bind(SearchFilter.Filter);
        Model.ContentMessage.OnValueChangedTo += SetNoContentMessage;
        Model.HasContent.OnValueChangedTo += SetNoContentMessageActive;
        Model.OnScrollToItem += TryScrollToItem;

        Model.CurrentToggle.OnValueChanged += DelayedFilter;
        SearchFilter.Filter.OnValueChanged += DelayedFilter;
        DropdownFilters.OnFiltersChanged += DelayedFilter;
        SortComparers.CurrentlySelected.OnValueChanged += DelayedFilter;
        BackingPanel.OnPointerClick += ClearCurrentSelection;

        // The subscriptions above react only to later changes, so the current values are applied
        // once here.
        SetNoContentMessage(Model.ContentMessage.Value);
        SetNoContentMessageActive(Model.HasContent.Value);
        SetLoaderActive(Model.IsLoading.Value);
        SetWordFilterActive(Model.IsWordFilterEnabled.Value);
        SetGridListModeActive(Model.SupportsGridListMode.Value);
        SetUIResizeModeActive(Model.SupportsUIResize.Value);

        SetupFromModel();

        GridListMode.InitializePrefs();
        MenuUISize.InitializePrefs();
        // The size handler runs at once with the saved value and again on every later change.
        MenuUISize.UISize.InvokeAndRegisterOnValueChangedTo(OnUISizeChanged);
    }

    private void SetupFromModel()
    {
        SetActions();
        SetToggleFilters();
        SetDropdownFilters();
        SetSortComparers();
        SetData();
    }

    protected virtual void OnDestroy()
    {
        Selection.OnCollectionModified -= DelayedRefresh;
        Model.TryGetSelectionRangeEvent -= TryGetSelectionRange;

        Model.Items.OnCollectionModified -= SetData;
        Model.Actions.OnCollectionModified -= SetActions;
        Model.Toggles.OnCollectionModified -= SetToggleFilters;
        Model.Dropdowns.OnCollectionModified -= SetDropdownFilters;
        Model.Sorters.OnCollectionModified -= SetSortComparers;
        Model.IsLoading.OnValueChangedTo -= SetLoaderActive;
        Model.IsWordFilterEnabled.OnValueChangedTo -= SetWordFilterActive;
        Model.SupportsGridListMode.OnValueChangedTo -= SetGridListModeActive;
        Model.SupportsUIResize.OnValueChangedTo -= SetUIResizeModeActive;
        Model.WordFilter.UnBind(SearchFilter.Filter);
        Model.ContentMessage.OnValueChangedTo -= SetNoContentMessage;
        Model.HasContent.OnValueChangedTo -= SetNoContentMessageActive;
        Model.CurrentToggle.OnValueChanged -= DelayedFilter;
        Model.OnScrollToItem -= TryScrollToItem;

        SearchFilter.Filter.OnValueChanged -= DelayedFilter;
        DropdownFilters.OnFiltersChanged -= DelayedFilter;
        SortComparers.CurrentlySelected.OnValueChanged -= DelayedFilter;
        BackingPanel.OnPointerClick -= ClearCurrentSelection;
        OnItemsFiltered -= SortAndUpdateDropdownFilters;
        MenuUISize.UISize.OnValueChangedTo -= OnUISizeChanged;
    }

    private void SetNoContentMessage(string message)
    {
        NoContentMessage.text = message;
    }

    private void SetNoContentMessageActive(bool hasContent)
    {
        NoContentMessage.gameObject.SetActive(!hasContent);
    }

    private void SetLoaderActive(bool isActive)
    {
        Loader.SetActive(isActive);
    }

    private void SetWordFilterActive(bool isActive)
    {
        SearchFilter.gameObject.SetActive(isActive);
    }

    private void SetGridListModeActive(bool isActive)
    {
        GridListMode.gameObject.SetActive(isActive);
    }

    private void SetUIResizeModeActive(bool isActive)
    {
        MenuUISize.gameObject.SetActive(isActive);
    }

    private void SortAndUpdateDropdownFilters(object _)
    {
        // Dropdown values are gathered during Allows, so they can only be published after the pass
        // finishes.
        SortComparers.Sort(FilteredItems);
        DropdownFilters.ApplyNextValues();
    }

    protected override bool Allows(SelectableMenuItemData item)
    {
        bool allows = true;
        // Each filter receives the running result, and the toggle filter skips its test once an
        // item is already rejected.
        allows &= ToggleFilters.Allows(item, allows);
        allows &= SearchFilter.Allows(item, allows);
        allows &= DropdownFilters.Allows(item, allows);
        return allows;
    }

    // manually select between first and last selected to handle ordering
    private bool TryGetSelectionRange(SelectableMenuItemData forItem, ICollection<ISelectable> range)
    {
        int myIndex = FilteredItems.IndexOf(forItem);
        if (myIndex < 0)
        {
            // perhaps the item has been filtered, in which case range selection fails
            return false;
        }

        // Finds the selected row furthest from the clicked one and adds every filtered row between
        // them, inclusive. E.g. clicking row 6 with rows 2 and 4 selected makes row 2 furthest
        // (distance 4), so rows 2 to 6 are added. With nothing selected, only the clicked row is
        // returned.
        int furthestFromMy = 0;
        int furthestIndex = myIndex;
        for (int i = 0; i < FilteredItems.Count; i++)
        {
            var item = FilteredItems[i];
            if (item.IsSelected == true)
            {
                int distance = Mathf.Abs(i - myIndex);
                // Strictly greater keeps the lower index on a tie: clicking row 5 with rows 3 and
                // 7 selected gives rows 3 to 5.
                if (distance > furthestFromMy)
                {
                    furthestFromMy = distance;
                    furthestIndex = i;
                }
            }
        }

        int start = myIndex < furthestIndex ? myIndex : furthestIndex;
        int end = myIndex < furthestIndex ? furthestIndex : myIndex;
        for (int i = start; i <= end; i++)
        {
            range.Add(FilteredItems[i].Selectable);
        }

        return true;
    }

    private void SetData()
    {
        SetContent(Model.Items);
    }

    private void SetActions()
    {
        Actions.SetActions(Model.Actions);
    }

    private void SetToggleFilters()
    {
        ToggleFilters.SetToggleFilters(Model.Toggles, Model.CurrentToggle);
    }

    private void SetDropdownFilters()
    {
        DropdownFilters.SetDropdownFilters(Model.Dropdowns);
    }

    private void SetSortComparers()
    {
        SortComparers.SetSortComparers(Model.Sorters);
    }

    private void OnUISizeChanged(float uiSize)
    {
        // Mathf.Lerp clamps uiSize to 0 to 1, so row heights run from 30 to 50; a size of 0.5
        // gives rows 40 high.
        float height = Mathf.Lerp(_minListItemSize, _maxListItemSize, uiSize);
        Vector2 sizeDelta = _templateRect.sizeDelta;
        sizeDelta.y = height;
        _templateRect.sizeDelta = sizeDelta;

        // The list view receives the same height as the template.
        RecyclingListView.SetItemsHeight(sizeDelta);
    }

    protected override void SetItem(RecyclingListViewItem item, int rowIndex)
    {
        base.SetItem(item, rowIndex);

        var data = FilteredItems[rowIndex];
        // This runs on every bind, so a recycled row starts from the default texture before its
        // own thumbnail arrives.
        data.InitialiseThumbnail(DefaultTexture);

        item.GetComponent<SelectableMenuItemView>().Data = data;
    }

    private void ClearCurrentSelection(PointerEventData _)
    {
        // Clicking the empty backing panel clears the whole selection.
        Selection.Clear();
    }

    private void TryScrollToItem(SelectableMenuItemData item)
    {
        int index = FilteredItems.FindIndex((i) => { return i.Equals(item); });
        // Items that are filtered out cannot be scrolled to.
        if (index == -1)
        {
            return;
        }

        // Scrolls only when the row is off screen, so a visible row does not jump to the top.
        if (!RecyclingListView.IsRowIndexVisible(index))
        {
            RecyclingListView.ScrollToRowTop(index);
        }
    }
}
