/*
 * Binds one filter row's name and value dropdowns to a PdsFilter. Init fills the name dropdown
 * from the keys of pdsFilterValues, then fills the value dropdown from the list under the chosen
 * name. Any stored name or value that those lists don't contain is cleared. A later name change
 * rewrites the filter's name and reloads the values, which can clear the filter's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX;
using UnityEngine;
using UnityEngine.UI;

public interface IPDSFilterViewSetItem : IComponent
{
    public event Action OnRemove;

    public event Action<string, int> OnNameChanged;
    public event Action<string, int> OnValueChanged;

    public string Name { set; get; }
    public string Value { set; get; }

    public void Init(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues);
}

public class PDSFilterViewSetItem : MonoBehaviour, IPDSFilterViewSetItem
{
    [field: Header("Dropdowns")]
    [field: SerializeField]
    public SearchableDropdown NameDropdown { get; private set; }
    [field: SerializeField]
    public SearchableDropdown ValueDropDown { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField]
    public Button RemoveButton { get; private set; }

    public event Action OnRemove = () => {};

    /// <summary>
    /// These events forward straight to the dropdowns, so handlers attach to the dropdown objects
    /// themselves.
    /// </summary>
    public event Action<string, int> OnNameChanged
    {
        add => NameDropdown.OnValueChanged += value;
        remove => NameDropdown.OnValueChanged -= value;
    }
    public event Action<string, int> OnValueChanged
    {
        add => ValueDropDown.OnValueChanged += value;
        remove => ValueDropDown.OnValueChanged -= value;
    }

    public string Name
    {
        set => NameDropdown.SetSelectedValue(value);
        get => NameDropdown.SelectedValue;
    }
    public string Value
    {
        set => ValueDropDown.SetSelectedValue(value);
        get => ValueDropDown.SelectedValue;
    }

    public void Init(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues)
    {
        SetFilterNames(filter, pdsFilterValues);
        SetFilterValues(filter, pdsFilterValues);

        // Handlers are attached only after the starting selections are set.
        OnNameChanged += (string newName, int _) => { filter.Name = newName; SetFilterValues(filter, pdsFilterValues); };
        OnValueChanged += (string newValue, int _) => filter.Value = newValue;

        RemoveButton.onClick.AddListener(() => OnRemove());
    }

    private void SetFilterNames(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues)
    {
        List<string> filterNames = pdsFilterValues.Keys.ToList();

        NameDropdown.SetValues(filterNames);

        string name = filter.Name;

        if (!filterNames.Contains(name)) {
            name = null;
        }

        // The chained assignment gives filter.Name the local name, not whatever the dropdown
        // reports back. Example: keys Level and Zone with a stored name of Phase leave both at
        // null.
        filter.Name = Name = name;
    }

    private void SetFilterValues(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues)
    {
        List<string> filterValues;

        // A null, empty or unknown name gives an empty list, so Contains fails and the value is
        // cleared.
        if (string.IsNullOrEmpty(filter.Name) || !pdsFilterValues.TryGetValue(filter.Name, out filterValues)) {
            filterValues = new();
        }

        ValueDropDown.SetValues(filterValues);

        string value = filter.Value;

        if (!filterValues.Contains(value)) {
            value = null;
        }

        filter.Value = Value = value;
    }
}
