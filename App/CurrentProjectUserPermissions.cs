/// <summary>
/// Holds the current project user's permissions as an eventful value that starts at Creator. Each
/// construction replaces the static Instance, logging an error if one was already set. Dispose
/// clears Instance only while this object is still the registered one.
/// </summary>
public class CurrentProjectUserPermissions : EventfulValue<UserAccessPermissions>, ICurrentProjectUserPermissions
{
    public static CurrentProjectUserPermissions Instance { get; private set; }

    public CurrentProjectUserPermissions()
    {
        ResetValue();

        if (Instance != null)
        {
            Log.Error($"{nameof(CurrentProjectUserPermissions)}.{nameof(Instance)} has already been initialised.");
        }

        Instance = this;
    }

    public void Dispose()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ResetValue()
    {
        Value = UserAccessPermissions.Creator;
    }
}
