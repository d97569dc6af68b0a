/*
 * A named dashboard entry whose string Value raises OnValueChanged on every assignment, even an
 * unchanged one. Label falls back to Attribute when no override name is given.
 */
using System;

public class DashboardItem
{
    public readonly string Attribute;
    private string _label;
    private string _value;

    public string Label => string.IsNullOrEmpty(_label) ? Attribute : _label;
    public event Action<string> OnValueChanged = a => { };

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            OnValueChanged(_value);
        }
    }

    public DashboardItem(string attribute, string overrideLabelName = "")
    {
        Attribute = attribute;
        _label = overrideLabelName;
    }
}
