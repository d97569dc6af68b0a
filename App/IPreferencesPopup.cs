/// <summary>
/// Shows the preferences popup; this contract has no matching hide call and no result.
/// </summary>
public interface IPreferencesPopup
{
    void Show();
}
