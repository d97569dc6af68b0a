/*
 * A popup for picking a time on a 12-hour clock with an AM/PM dropdown. TimePickerFactory only
 * binds the view interface to this component through PopupFactory. Show stores the callback and
 * resets the display to 0:00 AM. The step buttons wrap hours modulo 12 and minutes modulo 60.
 * Accept converts the result to 24-hour form, passes it to the stored callback and hides the
 * popup, so Show must run before Accept is pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class TimePickerFactory : PopupFactory<ITimePickerView, TimePickerView>
{
}

public class TimePickerView : MonoBehaviour, ITimePickerView, IPopup
{
    [field: SerializeField] public PopupContent PopupContent { get; private set; }
    [field: Header("Texts")]
    [field: SerializeField] public TMP_Text HoursText { get; private set; }
    [field: SerializeField] public TMP_Text MinutesText { get; private set; }
    [field: Header("Buttons")]
    [field: SerializeField] public Button HoursUpButton { get; private set; }
    [field: SerializeField] public Button HoursDownButton { get; private set; }
    [field: SerializeField] public Button MinutesUpButton { get; private set; }
    [field: SerializeField] public Button MinutesDownButton { get; private set; }
    [field: SerializeField] public Button AcceptButton { get; private set; }
    [field: SerializeField] public Button CancelButton { get; private set; }
    [field: Header("Dropdown")]
    [field: SerializeField] public TMP_Dropdown AmPmDropdown { get; private set; }

    /// <summary>
    /// Receives hours in the range 0..23 after the AM/PM conversion, and minutes in the range
    /// 0..59.
    /// </summary>
    public delegate void TimePickedDelegate(int hours, int minutes);

    private TimePickedDelegate _onAccept;

    /// <summary>
    /// Explicit implementation that hands IPopup this component's own GameObject.
    /// </summary>
    GameObject IPopup.gameObject => base.gameObject;

    private bool _am;
    public bool Am
    {
        get => _am;
        set
        {
            _am = value;
            // Index 0 means AM and 1 means PM; SetValueWithoutNotify keeps the dropdown listener
            // below from firing.
            AmPmDropdown.SetValueWithoutNotify(value ? 0 : 1);
        }
    }

    private int _hours;
    public int Hours
    {
        get => _hours;
        set
        {
            // Wraps in both directions: 11 + 1 gives 0 and 0 - 1 gives 11.
            _hours = Mod(value, 12);
            HoursText.text = $"{_hours}";
        }
    }

    private int _minutes;
    public int Minutes
    {
        get => _minutes;
        set
        {
            _minutes = Mod(value, 60);
            // Always two digits, so 5 is shown as "05".
            MinutesText.text = $"{_minutes:00}";
        }
    }

    private static int Mod(int a, int n)
    {
        // C#'s % keeps the sign of the dividend, so -1 % 12 is -1; adding n and taking the
        // remainder again gives 11.
        return ((a % n) + n) % n;
    }

    protected virtual void Awake()
    {
        AcceptButton.onClick.AddListener(() =>
        {
            var paddedHours = Hours;
            // PM adds 12: 3 PM gives 15, 0 PM gives 12, and 0 AM stays 0.
            if (!Am)
            {
                paddedHours += 12;
            }
            _onAccept(paddedHours, Minutes);
            ((IPopup)this).Hide();
        });
        CancelButton.onClick.AddListener(((IPopup)this).Hide);
        
        HoursUpButton.onClick.AddListener(() =>
        {
            Hours += 1;
        });
        HoursDownButton.onClick.AddListener(() =>
        {
            Hours -= 1;
        });
        
        MinutesUpButton.onClick.AddListener(() =>
        {
            Minutes += 1;
        });
        MinutesDownButton.onClick.AddListener(() =>
        {
            Minutes -= 1;
        });

        AmPmDropdown.onValueChanged.AddListener(index =>
        {
            // Writes the field instead of the property, which would push the value back into the
            // dropdown.
            _am = index == 0;
        });
    }

    public void Show(TimePickedDelegate onAccept)
    {
        _onAccept = onAccept;
        
        Hours = 0;
        Minutes = 0;
        Am = true;
    }
}
