using UnityEngine;

/// <summary>
/// Static preference properties are initialised on first access of the type, which may create
/// default folders on disk.
/// </summary>
public class LorsaniaFoldersBuilder : LorsaniaFolders
{
    // Folders
    public const string VideoFolderName = "VideoExports";
    public const string ScreenshotFolderName = "Screenshots";
    public const string ProgrammeFolderName = "ProgrammeExports";
    public const string LorsaniaCacheFolderName = "LorsaniaCache";

    /// <summary>
    /// Old keys are only read, never removed, so a value stored under the old prefix keeps being
    /// used as the default.
    /// </summary>
    public const string PrefKeyPrefix = "LorsaniaFolders.";
    public const string OldPrefKeyPrefix = "PreferencesViewController.";

    public LorsaniaFoldersBuilder()
    {
        // Initialize the cache folder path ensuring that it is at AppData if not otherwise specified or invalid.
        if (!FolderValidator.CanReadAndWriteTo(CacheFolder.Value))
        {
            // Replaces an unreadable or unwritable stored cache path with AppData; this may store
            // null if AppData is also not writable.
            CacheFolder.Value = FolderValidator.CanCreateFolderAtAppData();
        }

        // Invokes SetCacheFolder once with the current value and again on every change, so the
        // cache location is applied at construction.
        CacheFolder.InvokeAndRegisterOnValueChangedTo(SetCacheFolder);
    }

    public void Dispose()
    {
        // Unhooks the handler registered in the constructor; without it the static preference
        // would keep this instance alive.
        CacheFolder.OnValueChangedTo -= SetCacheFolder;
    }
    
    /// <summary>
    /// Retrieves the specified folder path, ensuring backwards compatibility and creating it if it doesn't exist.
    /// </summary>
    /// <param name="folderName">The name of the folder whose path needs to be retrieved.</param>
    /// <param name="defaultFolderName">Default folder name.</param>
    /// <returns>The absolute path of the specified folder.</returns>
    private static string GetFolderWithBackwardCompatibility(string folderName, string defaultFolderName)
    {
        // Check for old preference keys first for backwards compatibility
        var storedFolder = LocalPrefs.String.Get(OldPrefKeyPrefix + folderName, null);
        // A non-empty value under the old key wins even if that folder no longer exists; it is not
        // validated here.
        if (!string.IsNullOrEmpty(storedFolder?.Value))
        {
            return storedFolder.Value;
        }

        return FolderValidator.GetAndCreateValidatedDefaultFolder(defaultFolderName);
    }

    // Folder References for External Libraries.  
    // These have to be references and not constants because we don't control their initialization.
    public static LocalPrefs.ILocalPref<string> ScreenshotFolder { get; } = LocalPrefs.String.Get($"LorsaniaFolders.ScreenshotFolder",
        GetFolderWithBackwardCompatibility(nameof(ScreenshotFolder), ScreenshotFolderName));

    public static LocalPrefs.ILocalPref<string> VideoFolder { get; } = LocalPrefs.String.Get($"LorsaniaFolders.VideoFolder",
        GetFolderWithBackwardCompatibility(nameof(VideoFolder), VideoFolderName));

    public static LocalPrefs.ILocalPref<string> ProgrammeExportFolder { get; } = LocalPrefs.String.Get($"LorsaniaFolders.ProgrammeExportFolder",
        GetFolderWithBackwardCompatibility("ProgrammeFolder", ProgrammeFolderName));

    public static LocalPrefs.ILocalPref<string> CacheFolder { get; } =LocalPrefs.String.Get($"LorsaniaFolders.CacheFolder",
        FolderValidator.CanCreateFolderAtAppData());
}
