using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;

/// <summary>
/// Popup that edits a colour with red, green and blue sliders. OnColorChange follows each slider
/// move; OnViewClosed gets the final colour when the popup goes away.
/// </summary>
public class ColourPickerView : MonoBehaviour, IColourPickerView
{
    public class ColorUpdateEvent : UnityEvent<Color>
    {
    }

    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: SerializeField]
    public Slider Red { get; private set; }

    [field: SerializeField]
    public Slider Green { get; private set; }

    [field: SerializeField]
    public Slider Blue { get; private set; }

    public ColorUpdateEvent OnColorChange { get; } = new ColorUpdateEvent();
    public ColorUpdateEvent OnViewClosed { get; } = new ColorUpdateEvent();

    GameObject IPopup.gameObject => gameObject;

    private Color _color = Color.white;

    protected virtual void Awake()
    {
        Red.onValueChanged.AddListener(_ => OnSliderChanged());
        Green.onValueChanged.AddListener(_ => OnSliderChanged());
        Blue.onValueChanged.AddListener(_ => OnSliderChanged());
    }

    protected virtual void OnDestroy()
    {
        OnViewClosed.Invoke(_color);
    }

    /// <summary>
    /// Shows the colour without raising OnColorChange.
    /// </summary>
    public void SetColor(Color color)
    {
        _color = color;
        Red.SetValueWithoutNotify(color.r);
        Green.SetValueWithoutNotify(color.g);
        Blue.SetValueWithoutNotify(color.b);
    }

    private void OnSliderChanged()
    {
        _color = new Color(Red.value, Green.value, Blue.value, _color.a);
        OnColorChange.Invoke(_color);
    }
}
