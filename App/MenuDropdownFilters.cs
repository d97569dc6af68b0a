/*
 * Builds one TMP dropdown per DropdownFilter, each listing "Any" at index 0 followed by the
 * filter's values, and reports changes through OnFiltersChanged. Binding gives each filter two
 * callbacks: OnValues repopulates its dropdown and OnCurrentValue forwards to FiltersChanged.
 * muteEvents suppresses that notification while dropdowns are rewritten in code, so ClearFilters
 * raises one change at the end. Allows then tests an item against every filter's current value.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuDropdownFilters : MonoBehaviour
{
    private bool muteEvents;

    public event System.Action OnFiltersChanged = () => { };
    public List<DropdownFilter> Filters { get; } = new();

    [field: SerializeField] public Button ClearButton { get; private set; }
    [field: SerializeField] public TMP_Dropdown DropdownTemplate { get; private set; }
    [field: SerializeField] public Transform ContentRoot { get; private set; }

    private readonly ActivePrefabPool<TMP_Dropdown> Dropdowns = new();

    protected virtual void Awake()
    {
        ClearButton.onClick.AddListener(ClearFilters);
    }

    protected virtual void OnDestroy()
    {
        UnbindFilters();
        Dropdowns.ReleaseAllAndClear();
        Dropdowns.Dispose();
    }

    private void UnbindFilters()
    {
        foreach (DropdownFilter filter in Filters)
        {
            // Cleared before the list is replaced or the component destroyed, so old filters stop
            // driving these dropdowns.
            filter.OnValues = null;
            filter.OnCurrentValue = null;
        }
    }

    private void ClearFilters()
    {
        if (Filters.IsNullOrEmpty())
        {
            return;
        }

        muteEvents = true;

        for (int dropdownIndex = 0; dropdownIndex < Dropdowns.ActiveItems.Count; dropdownIndex++)
        {
            // Setting -1 reaches the value listener, which decrements it to -2 and sets the
            // filter's current value to null.
            Dropdowns.ActiveItems[dropdownIndex].value = -1;
        }

        muteEvents = false;
        FiltersChanged();
    }

    private void FiltersChanged()
    {
        if (!muteEvents)
        {
            OnFiltersChanged();
        }
    }

    /// <summary>
    /// Meant for chaining after earlier filters: a false input is returned unchanged, otherwise the
    /// first filter that rejects the item makes it false.
    /// </summary>
    public bool Allows(SelectableMenuItemData menuItem, bool allows)
    {
        if (allows)
        {
            foreach (DropdownFilter filter in Filters)
            {
                if (!filter.Allows((string)filter.CurrentValue, menuItem))
                {
                    return false;
                }
            }
        }

        return allows;
    }

    public void ApplyNextValues()
    {
        foreach (DropdownFilter filter in Filters)
        {
            filter.ApplyNextValues();
        }
    }

    public void SetDropdownFilters(IEnumerable<DropdownFilter> filters)
    {
        Dropdowns.Prefab = DropdownTemplate;

        UnbindFilters();
        Filters.Clear();
        Filters.AddRange(filters);

        if (Filters.IsNullOrEmpty())
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        for (int i = 0; i < Filters.Count; i++)
        {
            DropdownFilter filter = Filters[i];
            bool existed = i < Dropdowns.ActiveItems.Count;
            TMP_Dropdown dropdown = Dropdowns.GetOrAcquire(i, ContentRoot);
            dropdown.placeholder.GetComponent<TMP_Text>().text = filter.Placeholder;
            filter.OnValues = () =>
            {
                muteEvents = true;
                PopulateDropdown(filter, dropdown);
                muteEvents = false;
            };
            // Raising the values change here lets the newly bound OnValues fill the dropdown at
            // bind time.
            filter.Values.InvokeCollectionModified();
            filter.OnCurrentValue = FiltersChanged;

            if (!existed)
            {
                int index = i;
                dropdown.onValueChanged.AddListener((valueIndex) =>
                {
                    // Picking "Any" clears the selection to -1, which re-enters this listener and
                    // clears the filter's current value to null.
                    if (valueIndex == 0)
                    {
                        dropdown.value = -1;
                        return;
                    }

                    // Shifts past the "Any" entry, e.g. dropdown index 3 maps to value index 2.
                    valueIndex--;
                    // Read from Filters by index instead of the captured filter, so a reused
                    // dropdown follows whichever filter now holds its slot.
                    DropdownFilter filter = Filters[index];
                    filter.CurrentValue.Value = valueIndex >= 0 ? filter.Values[valueIndex] : null;
                });
            }
        }

        Dropdowns.ReleaseExcess(Filters.Count);
    }

    private static TMP_Dropdown.OptionData _noneOption = new("Any");

    private static void PopulateDropdown(DropdownFilter filter, TMP_Dropdown dropdown)
    {
        dropdown.ClearOptions();
        dropdown.SetOptions(filter.Values);
        dropdown.options.Insert(0, _noneOption);

        // A current value missing from the list gives -1, which leaves the dropdown unselected;
        // one found at 2 selects dropdown index 3.
        int valueIndex = filter.Values.IndexOf((string)filter.CurrentValue);
        if (valueIndex >= 0)
        {
            valueIndex++;
        }
        dropdown.value = valueIndex;
        dropdown.RefreshShownValue();
    }
}
