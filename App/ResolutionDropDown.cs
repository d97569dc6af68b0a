/*
 * Keeps a resolution preset dropdown in step with width and height input fields. Picking a preset
 * writes its size into both inputs. Editing either input parses the pair and selects the matching
 * preset, or -1 when none matches. The selection is set without notification, so the dropdown's
 * own handler does not run again.
 */
using UnityEngine;

/// <summary>
/// Populates a dropdown field with common resolution options.
/// </summary>
public class ResolutionDropDown : MonoBehaviour
{
    /// <summary>
    /// Display labels, matched to Sizes by index; both arrays must keep the same order and length.
    /// </summary>
    private static readonly string[] Values = new []
    {
        "720p",
        "1080p",
        "2K QHD",
        "4K UHD",
        "8K UHD",
    };

    private static readonly Vector2Int[] Sizes = new []
    {
        new Vector2Int(1280, 720),
        new Vector2Int(1920, 1080),
        new Vector2Int(2560, 1440),
        new Vector2Int(3840, 2160),
        new Vector2Int(7680, 4320),
    };

    [SerializeField] private string _name;
    [SerializeField] private Deets.DropdownFieldView _dropdownField = null;
    [SerializeField] private Deets.InputFieldView _widthField = null;
    [SerializeField] private Deets.InputFieldView _heightField = null;

    protected virtual void Start()
    {
        _dropdownField.Label.Text = _name;
        // -1 leaves no entry selected until SetValueFromInputs matches the starting input values.
        _dropdownField.Set(-1, Values);
        SetValueFromInputs();

        _dropdownField.Eventful.OnValueChangedTo += OnValueChanged;
        _widthField.InputField.onValueChanged.AddListener(_ => SetValueFromInputs());
        _heightField.InputField.onValueChanged.AddListener(_ => SetValueFromInputs());
    }

    private void OnValueChanged(int value)
    {
        // Ignores -1, the custom state, and any index outside Sizes.
        if (value >= 0 && value < Sizes.Length)
        {
            var size = Sizes[value];
            // Setting the text fires each input's onValueChanged, which runs SetValueFromInputs.
            // That finds the same preset and reselects it without notification, so no loop occurs.
            _widthField.Value.SetText(size.x.ToString());
            _heightField.Value.SetText(size.y.ToString());
        }
    }

    private void SetValueFromInputs()
    {
        if (int.TryParse(_widthField.Text, out var width) && int.TryParse(_heightField.Text, out var height))
        {
            SetPresetResolutionIndex(new Vector2Int(width, height));
        }
        else
        {
            // Empty or non-numeric input counts as a custom resolution.
            _dropdownField.DropdownField.SetValueWithoutNotify(-1);
        }
    }

    private void SetPresetResolutionIndex(Vector2Int resolution)
    {
        for (int i = 0; i < Sizes.Length; i++)
        {
            // For example, 1920 by 1080 selects index 1, while 1920 by 1200 falls through to -1.
            if (Sizes[i] == resolution)
            {
                _dropdownField.DropdownField.SetValueWithoutNotify(i);
                return;
            }
        }
        
        _dropdownField.DropdownField.SetValueWithoutNotify(-1);
    }
}
