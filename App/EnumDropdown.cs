/*
 * Fills a TMP dropdown with the names of enum T and maps selected indices back to enum values. An
 * optional blank first option shifts every enum index up by one. Awake builds the options and
 * starts listening. TrackValue raises OnValue for any change except picking the blank option.
 * SetValue moves the selection from code and can raise the same path through onValueChanged. With
 * ResetAfterChange the dropdown drops its selection after each change, so it works as a one-shot
 * picker.
 */
using System;
using TMPro;
using UnityEngine;

public abstract class EnumDropdown<T> : MonoBehaviour where T : Enum
{
    [field: SerializeField] public bool AddEmptyOption { get; private set; }
    [field: SerializeField] public bool ResetAfterChange { get; private set; }
    [field: SerializeField] public TMP_Dropdown Dropdown { get; private set; }
    
    public T Value
    {
        get
        {
            var dropdownIndex = Dropdown.value;
            // With the blank option, dropdown index 3 maps to enum index 2. Index 0 is not
            // decremented, so the blank reads as the first enum value.
            if (AddEmptyOption && dropdownIndex > 0)
                dropdownIndex -= 1;
            return EnumNames<T>.Values[dropdownIndex];
        }
        set => SetValue(value, notify: true);
    }
    
    void Awake()
    {
        Dropdown.ClearOptions();
        if (AddEmptyOption)
            Dropdown.options.Add(new TMP_Dropdown.OptionData());
        Extensions.AddOptions(Dropdown, EnumNames<T>.Names);
        Dropdown.value = -1;
        
        Dropdown.onValueChanged.AddListener(TrackValue);
    }

    void TrackValue(int index)
    {
        if (AddEmptyOption && index == 0)
            return;
        OnValue(Value);
        
        if (ResetAfterChange)
        {
            Dropdown.SetValueWithoutNotify(-1);
            Dropdown.RefreshShownValue();
        }
    }
    
    public void SetValue(T value, bool notify)
    {
        var index = EnumNames<T>.GetIndex(value);
        // GetIndex gives -1 for a value it cannot find, and then nothing changes.
        if (index != -1)
        {
            if (AddEmptyOption)
                index++;
            
            Dropdown.SetValueWithoutNotify(index);
            Dropdown.RefreshShownValue();
            
            if (notify)
                Dropdown.onValueChanged.Invoke(index);
        }
    }
    
    /// <summary>
    /// Starting with an empty handler lets OnValue be invoked without a null check.
    /// </summary>
    public event Action<T> OnValue = _ => { };
}
