/*
 * Builds the option list for one dropdown while filtering runs. Each call to Allows records the
 * item's value in NextValues and tests it against the chosen value. ApplyNextValues then publishes
 * those values, sorted, into Values and drops the current choice if it no longer occurs. Allows
 * must run over the items before ApplyNextValues, because NextValues is emptied after each
 * publish. The two callback properties each move a single subscription onto CurrentValue or
 * Values.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropdownFilter
{
    public readonly string Placeholder;
    public readonly System.Func<SelectableMenuItemData, string> GetValue;
    public EventfulValue<string> CurrentValue = new EventfulValue<string>();
    public readonly HashSet<string> NextValues = new HashSet<string>();
    public readonly EventfulList<string> Values = new EventfulList<string>();

    private System.Action _onCurrentValue;
    public System.Action OnCurrentValue 
    { 
        get
        {
            return _onCurrentValue;
        }

        // The previous callback is unhooked before the new one is hooked, so repeated assignment
        // never leaves more than one of these callbacks subscribed. Assigning null only
        // unsubscribes.
        set
        {
            if (_onCurrentValue == value)
            {
                return;
            }

            if (_onCurrentValue != null)
            {
                CurrentValue.OnValueChanged -= _onCurrentValue;
            }

            _onCurrentValue = value;

            if (_onCurrentValue != null)
            {
                CurrentValue.OnValueChanged += _onCurrentValue;
            }
        } 
    }

    private System.Action _onValues;
    public System.Action OnValues 
    { 
        get
        {
            return _onValues;
        }

        set
        {
            if (_onValues == value)
            {
                return;
            }

            if (_onValues != null)
            {
                Values.OnCollectionModified -= _onValues;
            }

            _onValues = value;

            if (_onValues != null)
            {
                Values.OnCollectionModified += _onValues;
            }
        } 
    }

    public DropdownFilter(string placeholder, System.Func<SelectableMenuItemData, string> getValue)
    {
        Placeholder = placeholder;
        GetValue = getValue;
    }

    public bool Allows(string testValue, SelectableMenuItemData item)
    {
        // Values are recorded even for items that fail the test below, so the options reflect
        // every item seen, not only matches. E.g. with testValue "Red" and an item valued "Blue",
        // "Blue" is recorded and false is returned.
        string value = GetValue(item);
        if (!value.IsNullOrEmpty())
        {
            NextValues.Add(value);
        }

        // A null or empty choice means no filtering, so every item passes.
        if (!testValue.IsNullOrEmpty())
        {
            return value == testValue;
        }

        return true;
    }

    public void ApplyNextValues()
    {
        List<string> newValues = ObjectPool.AcquireList<string>(NextValues.Count);
        newValues.AddRange(NextValues);
        newValues.Sort();

        Values.SetContents(newValues);
        ObjectPool.Release(newValues);

        // Resets the choice when no item produced that value during this pass.
        if (!NextValues.Contains(CurrentValue))
        {
            CurrentValue.Value = null;
        }

        NextValues.Clear();
    }
}
