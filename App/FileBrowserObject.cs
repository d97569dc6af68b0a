
/// <summary>
/// Instance wrapper that passes each dialog call, with its arguments unchanged, to the static
/// FileBrowser methods, so callers can depend on IFileBrowserObject. TryGetFirst is not defined
/// here, so the interface's default body applies.
/// </summary>
public class FileBrowserObject : IFileBrowserObject
{
    public string[] ShowOpenFileDialog(string title = "Open File", string directory = "", bool multiple = false, params string[] extensions) => 
        FileBrowser.ShowOpenFileDialog(title, directory, multiple, extensions);

    public string[] ShowOpenFolderDialog(string title = "Open Folder", string directory = "", bool multiple = false) => 
        FileBrowser.ShowOpenFolderDialog(title, directory, multiple);

    public string ShowSaveDialog(string title = "Save", string directory = "", string defaultName = "", params string[] extensions) => 
        FileBrowser.ShowSaveDialog(title, directory, defaultName, extensions);
}
