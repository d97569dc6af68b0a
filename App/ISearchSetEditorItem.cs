/*
 * One search condition row with property, operator and value choices, each exposed as text and as
 * an index, with change events that carry both.
 */
using System;
using UnityEngine;

public interface ISearchSetEditorItem
{
    /// <summary>
    /// Each change event passes a string and an int, the same pair the Value and Index properties
    /// expose.
    /// </summary>
    event Action<string, int> OnPropertyChanged;
    event Action<string, int> OnOperatorChanged;
    event Action<string, int> OnValueChanged;
    event Action OnRemove;

    bool CanEdit { get; set; }
    /// <summary>
    /// Read-only, so the caller checks the row but cannot set it.
    /// </summary>
    bool IsValid { get; }
    string OperatorValue { get; }
    int OperatorIndex { get; }
    string PropertyValue { get; }
    int PropertyIndex { get; }
    string ValueValue { get; }
    int ValueIndex { get; }

    void SetOperatorOptions(string[] options);
    /// <summary>
    /// The overload with selected also sets which option starts out chosen.
    /// </summary>
    void SetOperatorOptions(string[] options, string selected);
    void SetPropertyOptions(string[] options);
    void SetPropertyOptions(string[] options, string selected);
    void SetValueOptions(string[] options);
    void SetValueOptions(string[] options, string selected);
}
