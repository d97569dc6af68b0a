/*
 * Represents one condition row with property, operator and value dropdowns and a remove button.
 * Each user pick is recorded in the matching Value and Index properties before the row's event
 * fires. The Set*Options methods fill a dropdown and select an entry; their one-argument overloads
 * reselect the recorded value. The value dropdown accepts free input only for the defined and
 * undefined operators, and a stale value is cleared when it no longer fits.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SearchSetEditorItem : MonoBehaviour, ISearchSetEditorItem
{
  [field: SerializeField] public SearchableDropdown PropertiesDropdown { get; private set; }
  [field: SerializeField] public TMP_Dropdown OperatorsDropdown { get; private set; }
  [field: SerializeField] public SearchableDropdown ValuesDropdown { get; private set; }
  [field: SerializeField] public Button RemoveItemButton { get; private set; }
  public string PropertyValue { get; private set; }
  public int PropertyIndex { get; private set; }
  public string OperatorValue { get; private set; }
  public int OperatorIndex { get; private set; }
  public string ValueValue { get; private set; }
  public int ValueIndex { get; private set; }
  public event Action<string, int> OnPropertyChanged = delegate { };
  public event Action<string, int> OnOperatorChanged = delegate { };
  public event Action<string, int> OnValueChanged = delegate { };
  public event Action OnRemove = delegate { };

  public bool IsValid
  {
    get
    {
      return (!string.IsNullOrEmpty(PropertyValue) && !string.IsNullOrEmpty(OperatorValue) && !string.IsNullOrEmpty(ValueValue));
    }
  }

  /// <summary>
  /// Edit permission is stored as the remove button's interactable state.
  /// </summary>
  public bool CanEdit
  {
    get => RemoveItemButton.interactable;
    set => RemoveItemButton.SetInteractable(value);
  }

  private void Awake()
  {
    PropertiesDropdown.OnValueChanged += OnPropertyDropdownChanged;
    // The option text is passed with its index, so the index must fall inside options.
    OperatorsDropdown.onValueChanged.AddListener(index => OnOperatorDropdownChanged(OperatorsDropdown.options[index].text, index));
    ValuesDropdown.OnValueChanged += OnValueDropdownChanged;
    RemoveItemButton.onClick.AddListener(() => OnRemove());
  }

  public void SetPropertyOptions(string[] options)
  {
    SetPropertyOptions(options, PropertyValue);
  }

  public void SetPropertyOptions(string[] options, string selected)
  {
    SetOptions(PropertiesDropdown, options, selected);
  }

  public void SetOperatorOptions(string[] options)
  {
    SetOperatorOptions(options, OperatorValue);
  }

  public void SetOperatorOptions(string[] options, string selected)
  {
    SetOptions(OperatorsDropdown, options, selected);
  }

  public void SetValueOptions(string[] options)
  {
    SetValueOptions(options, ValueValue);
  }

  public void SetValueOptions(string[] options, string selected)
  {
    // Runs after the new options are applied, so its check against AllValues uses the new value
    // list.
    SetOptions(ValuesDropdown, options, selected);
    SetValueDropdownOverride();
  }

  private void OnPropertyDropdownChanged(string value, int index)
  {
    PropertyValue = value;
    PropertyIndex = index;
    OnPropertyChanged(value, index);
  }

  private void OnOperatorDropdownChanged(string value, int index)
  {
    OperatorValue = value;
    OperatorIndex = index;
    OnOperatorChanged(value, index);
    // An operator change can switch the value dropdown between a fixed list and free input.
    SetValueDropdownOverride();
  }

  private void OnValueDropdownChanged(string value, int index)
  {
    ValueValue = value;
    ValueIndex = index;
    OnValueChanged(value, index);
  }

  private void SetOptions(SearchableDropdown dropdown, string[] options, string selected)
  {
    dropdown.SetValues(options, "Search...");
    dropdown.SetSelectedValue(selected);
  }

  /// <summary>
  /// Selects the position of selected in options, or -1 when selected is empty or absent; for
  /// example "y" in ["x", "y"] gives 1.
  /// </summary>
  private void SetOptions(TMP_Dropdown dropdown, string[] options, string selected)
  {
    dropdown.SetOptions(options);
    int index = -1;
    if (!string.IsNullOrEmpty(selected))
    {
      index = Array.IndexOf(options, selected);
    }
    dropdown.value = index;
  }

  /// <summary>
  /// Parses OperatorValue as an Operations name, case-sensitive. IS_DEFINED and IS_UNDEFINED enable
  /// free input, other names disable it, and a name that fails to parse leaves it unchanged. After
  /// that, a recorded value that is not in AllValues is cleared unless free input is on.
  /// </summary>
  private void SetValueDropdownOverride()
  {
    if (Enum.TryParse(typeof(Operations), OperatorValue, false, out var result))
    {
      Operations operation = (Operations)result;
      ValuesDropdown.OverrideInput = operation == Operations.IS_UNDEFINED || operation == Operations.IS_DEFINED;
    }

    if (!ValueValue.IsNullOrEmpty() && !ValuesDropdown.OverrideInput && !ValuesDropdown.AllValues.Contains(ValueValue))
    {
      ValuesDropdown.ClearDropdownInput();
    }
  }
}
