/*
 * Demo driver: on Start it subscribes to the dropdown's value event and loads a fixed set of
 * sample strings. It then shows each selected value in an optional text label.
 */
using TMPro;
using UnityEngine;

public class SearchableDropdownTest : MonoBehaviour
{
    [SerializeField]
    private SearchableDropdown _searchableDropDown;

    [SerializeField]
    private TextMeshProUGUI _displayValue;

    public string[] _values = new[] { "Test", "Toast", "Fest", "Feast", "Feat", "Feet", "Kent", "Clein", "Coastal", "123512Testing", "10101034582", "24Than627" };

    private void Start()
    {
        _searchableDropDown.OnValueChanged += OnDropdownChanged;
        _searchableDropDown.SetValues( _values , "Search...");
    }

    /// <summary>
    /// Clearing the dropdown passes a null value, which blanks the label.
    /// </summary>
    private void OnDropdownChanged(string value, int _)
    {
        if (_displayValue != null)
        {
            _displayValue.text = value; 
        }
    }
}
