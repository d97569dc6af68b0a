
/// <summary>
/// Abstraction over open-file, open-folder and save dialogs. Open dialogs return arrays of paths
/// and the save dialog returns a single path. TryGetFirst has a default body that forwards to
/// FileBrowser.TryGetFirst.
/// </summary>
public interface IFileBrowserObject
{
    string[] ShowOpenFileDialog(string title = "Open File", string directory = "", bool multiple = false,
        params string[] extensions);

    string[] ShowOpenFolderDialog(string title = "Open Folder", string directory = "", bool multiple = false);

    string ShowSaveDialog(string title = "Save", string directory = "", string defaultName = "",
        params string[] extensions);

    bool TryGetFirst(string[] paths, out string path) => FileBrowser.TryGetFirst(paths, out path);
}
