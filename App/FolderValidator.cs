using System;
using System.IO;
using System.Linq;

/// <summary>
/// Provides utility methods for validating and creating folders with appropriate permissions.
/// </summary>
public static class FolderValidator
{
    /// <summary>
    /// Checks if the application can create a folder at the specified absolute path by verifying write permissions.
    /// </summary>
    /// <param name="path">Absolute path to the folder to check for creation possibility.</param>
    /// <returns>True if the folder can be created at the specified path with appropriate permissions; otherwise, false.</returns>
    public static bool CanCreateFolderAt(string path)
    {
        // Null, empty and whitespace-only paths are rejected before any file system call, so the
        // recursion below always ends on a real string.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Path APIs can throw on malformed or overlong input; any such failure is reported as
        // "cannot create" rather than propagated.
        try
        {
            // Validate the path format first
            if (!IsValidPath(path))
            {
                Log.Warning($"Invalid path: '{path}'");
                return false;
            }

            // If the directory exists, check if we have write permissions
            if (Directory.Exists(path))
            {
                return HasWritePermission(path);
            }

            // If the directory doesn't exist, check if we can create it by testing its parent directory
            string parent = Path.GetDirectoryName(path);
            // A root such as "C:\" has no parent, so a missing root ends the recursion here with
            // false.
            if (string.IsNullOrEmpty(parent))
            {
                Log.Warning("Parent directory is empty");
                return false;
            }

            // Walks up until an existing ancestor is found; write access there stands for the
            // ability to create the whole missing chain.
            if (!Directory.Exists(parent))
            {
                // Recursively check if we can create the parent
                return CanCreateFolderAt(parent);
            }

            // Parent exists, check for write permission
            return HasWritePermission(parent);
        }
        catch (Exception ex)
        {
            // Log the exception and report failure
            Log.Warning($"Failed to validate folder path '{path}': {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Checks if the specified path is a valid absolute path.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <returns>True if the path is valid and absolute; otherwise, false.</returns>
    private static bool IsValidPath(string path)
    {
        // Path.GetInvalidPathChars varies by platform, so this check is only as strict as the
        // running OS.
        try
        {
            // Ensure the path does not contain any invalid characters
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                Log.Warning($"Invalid path characters found in '{path}'");
                return false;
            }

            // Ensure the path is absolute
            if (!Path.IsPathRooted(path))
            {
                Log.Warning($"Path is not Absolute: '{path}'");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Warning($"Exception while validating path '{path}': {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Checks if the application has read permission to the specified directory.
    /// </summary>
    /// <param name="directoryPath">Path to the directory to check</param>
    /// <returns>True if the application has read permission; otherwise, false.</returns>
    public static bool HasReadPermission(string directoryPath)
    {
        // Enumeration is lazy, so the access check only happens on the first MoveNext; an empty
        // directory still counts as readable.
        try
        {
            // Try reading anything from the directory
            using var enumerator = Directory.EnumerateFileSystemEntries(directoryPath).GetEnumerator();
            enumerator.MoveNext();
            return true;
        }
        catch (UnauthorizedAccessException e)
        {
            Log.Warning($"Read access denied for '{directoryPath}' : " + e.Message);
            return false;
        }
        catch (Exception ex)
        {
            Log.Warning($"Failed to check read permission for '{directoryPath}': {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Checks if the application has write permission to the specified directory by attempting to create and delete a temporary file.
    /// </summary>
    /// <param name="directoryPath">Path to the directory to check</param>
    /// <returns>True if the application has write permission; otherwise, false.</returns>
    static bool HasWritePermission(string directoryPath)
    {
        try
        {
            // A random file name avoids clashing with existing files, so an existing file is never
            // overwritten or deleted by this probe.
            var fileName = Path.Combine(directoryPath, Path.GetRandomFileName());
            // Buffer size 1 keeps the probe cheap; DeleteOnClose removes the file when the using
            // scope ends, even on the true return.
            using var fs = File.Create(fileName, 1, FileOptions.DeleteOnClose);

            // File created successfully, meaning we have write permissions to this directory
            // The file will be automatically deleted when the file handle is closed due to FileOptions.DeleteOnClose
            return true;
        }
        catch (Exception ex)
        {
            // If an exception occurs, log the exception
            // and assume no write permission
            Log.Warning($"Failed to check write permission for '{directoryPath}': {ex.Message}");
        }

        // An exception occurred, so we don't have write permission to this directory
        return false;
    }

    /// <summary>
    /// Checks if the application can create a folder within the user's Documents directory.
    /// </summary>
    /// <param name="subfolderName">The name of the subfolder to create within the Documents directory.</param>    
    /// <returns>The path of the created subfolder if it can be created; otherwise, null.</returns>
    public static string CanCreateFolderAtMyDocuments(string subfolderName)
    {
        // Resolves to Documents/<root folder>/<subfolder>; the folder is created as a side effect,
        // so callers get an existing path or null.
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            LorsaniaFolders.DefaultRootFolderName,
            subfolderName);
        if (CanCreateFolderAt(path))
        {
            try { Directory.CreateDirectory(path); return path; }
            catch (Exception e) { Log.Warning($"Failed to create directory at '{path}': {e.Message}"); }
        }
        return null;
    }

    /// <summary>
    /// Checks if the application can create a folder within the application's data directory.
    /// </summary>
    /// <returns>The path of the created folder if it can be created; otherwise, null.</returns>
    public static string CanCreateFolderAtAppData()
    {
        // Unlike the Documents variant, no subfolder name is appended, so every caller falling
        // back to AppData gets the same folder.
        var path = LorsaniaFolders.AppDataFolder;
        if (CanCreateFolderAt(path))
        {
            try { Directory.CreateDirectory(path); return path; }
            catch (Exception e) { Log.Warning($"Failed to create directory at '{path}': {e.Message}"); }
        }
        return null;
    }

    /// <summary>
    /// Prefers Documents, then AppData, then null; callers must handle null when neither location
    /// is writable.
    /// </summary>
    public static string GetAndCreateValidatedDefaultFolder(string subfolderName)
    {
        // Check if we can create the subfolder under the default root folder in "My Documents", and if not, use the AppData directory
        var myDocuments = CanCreateFolderAtMyDocuments(subfolderName);
        if (myDocuments != null)
        {
            return myDocuments;
        }

        // If "My Documents" is not accessible, fall back to the AppData directory
        var appDataPath = CanCreateFolderAtAppData();
        if (appDataPath != null)
        {
            return appDataPath;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Checks if the specified directory allows both read and write access.
    /// </summary>
    /// <param name="directoryPath">The path to the directory to check permissions for.</param>
    /// <returns>True if the specified directory allows both read and write access; otherwise, false.</returns>
    public static bool CanReadAndWriteTo(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            Log.Warning($"Invalid directory path: '{directoryPath}'");
            return false;
        }
        if (!Directory.Exists(directoryPath))
        {
            Log.Warning($"Directory does not exist: '{directoryPath}'");
            return false;
        }
        // Write is checked first so a missing or locked folder fails on the cheaper probe's log
        // before read is tried.
        return HasWritePermission(directoryPath) && HasReadPermission(directoryPath);
    }
}
