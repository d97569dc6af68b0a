/// <summary>
/// Sign-in settings kept on the device.
/// </summary>
public class LoginPrefs : ILoginPrefs
{
    public LocalPrefs.ILocalPref<bool> AdminMode { get; } = LocalPrefs.Bool.Get("LoginPrefs.AdminMode", false);
}
