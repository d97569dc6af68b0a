/*
 * Opens the preferences popup by switching its wrapped toggle on.
 */
using Deets;
using WinDocky;

public class PreferencesPopup : ComponentWrapper<TogglePopupContent>, IPreferencesPopup
{
    public void Show()
    {
        Target.Toggle.isOn = true;
    }
}
