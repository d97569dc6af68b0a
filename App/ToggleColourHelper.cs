/*
 * Recolours a toggle's icons and background to match its on state. It subscribes to the toggle's
 * value changes in Awake and recolours whenever MainColour is set or SetIsOnWithoutNotify changes
 * the state silently. Icons switch between the foreground and dark colours; the background shows
 * MainColour when on and the foreground colour when off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleColourHelper : MonoBehaviour
{
    private Color _mainColor = Color.white;
    
    /// <summary>
    /// Icons to colour on toggle.
    /// </summary>
    [field: SerializeField]
    public Graphic[] Icons { get; private set; }

    /// <summary>
    /// Background for the toggle.
    /// </summary>
    [field: SerializeField]
    public Image Background { get; private set; }

    public bool IsOn => Toggle?.isOn ?? false;

    private Toggle _toggle;
    public Toggle Toggle
    {
        get
        {
            // Fetched lazily, so members called before Awake still find the sibling component.
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            return _toggle;
        }
        private set
        {
            _toggle = value;
        }
    }

    public Color MainColour
    {
        get => _mainColor;
        set
        {
            _mainColor = value;
            // Repaints at once using the toggle's current state.
            ChangeColours(Toggle.isOn);
        }
    }

    private void Awake()
    {
        Toggle.onValueChanged.AddListener(ChangeColours);
        // Applies the colours for the initial state, since the listener only fires on later
        // changes.
        ChangeColours(Toggle.isOn);
    }

    /// <summary>
    /// Sets isOn without invoking callbacks and updates icons to matching colours.
    /// </summary>
    public void SetIsOnWithoutNotify(bool isOn)
    {
        Toggle.SetIsOnWithoutNotify(isOn);
        ChangeColours(isOn);
    }
    
    private void ChangeColours(bool isOn)
    {
        for (int i = 0; i < Icons.Length; i++)
        {
            Icons[i].color = isOn ? ColourHelper.ForegroundColour : ColourHelper.DarkColour;
        }
        // Background may be left unassigned, and is then skipped.
        if (Background)
        {
            Background.color = isOn ? MainColour : ColourHelper.ForegroundColour;
        }
    }
}
