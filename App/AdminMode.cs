/// <inheritdoc />
public class AdminMode : IAdminMode
{
    /// <inheritdoc />
    bool IAdminMode.Value => Features.AdminMode.Level == FeatureLevel.Advanced && LoginPrefs.AdminMode.Value;

    /// <summary>
    /// Value is true only when the AdminMode feature is Advanced and this preference is on.
    /// </summary>
    public readonly ILoginPrefs LoginPrefs;

    public AdminMode(ILoginPrefs loginPrefs) => LoginPrefs = loginPrefs;
}
