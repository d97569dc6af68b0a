using System.IO;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Manage LORSANIA folder structure.
/// </summary>
public class LorsaniaFolders
{
  public static string AppDataFolder => Application.persistentDataPath;

  /// <summary>
  /// Starts as the persistent data path. The paths below are rebuilt on every read, so they follow
  /// SetCacheFolder.
  /// </summary>
  public static string LorsaniaCacheFolder { get; private set; } = AppDataFolder;

  public static string DefaultRootFolderName => "LorsaniaBuilder";

  public static string DerivativesFolder => $"{LorsaniaCacheFolder}/Derivatives/";

  public static string CameraSnapsFolder => $"{LorsaniaCacheFolder}/CameraSnaps/";

  public static string ProgrammeFolder => $"{LorsaniaCacheFolder}/Programme/";

  /// <summary>
  /// Layouts stays under AppDataFolder and ignores SetCacheFolder.
  /// </summary>
  public static string LayoutsFolder => $"{AppDataFolder}/Layouts/";

  /// <summary>
  /// Materials and Resources have no trailing slash, unlike the other folders.
  /// </summary>
  public static string MaterialsFolder => $"{LorsaniaCacheFolder}/Materials";

  public static string ResourcesFolder => $"{LorsaniaCacheFolder}/Resources";

  /// <summary>
  /// Downloaded resource assets, one folder per bucket (callers append the bucket key).
  /// </summary>
  public static string PreppedAssetsFolder => $"{LorsaniaCacheFolder}/PreppedAssets/";

  public static string ViewAPIFolder => $"{LorsaniaCacheFolder}/ViewApi/";

  protected static void SetCacheFolder(string folderPath)
  {
    LorsaniaCacheFolder = folderPath;
  }

  public static string ArViewsFolder(int tenantId)
    => $"{LorsaniaCacheFolder}/ArViews/{tenantId}/";

  public static void DeleteFolder(string folder)
  {
    // A missing folder is ignored; otherwise all its contents are removed.
    if (Directory.Exists(folder))
      Directory.Delete(folder, recursive: true);
  }

  public static void OpenFolder(string folder)
  {
    if (Directory.Exists(folder))
    {
      // Opening relies on the OS shell handling a folder path, so the shell is asked for.
      Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
    }
  }
}
