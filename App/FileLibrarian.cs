/*
 * Binds a FileLibrary to the JSON file it is stored in and resolves item paths against that file's
 * folder. CreateState reports a file as out of date when its last write time is earlier than its
 * item's recorded DateModified; OnItemModified stamps the item and its existing files with one
 * shared time and, by default, rewrites the library file.
 */
using System;
using System.IO;

public class FileLibrarian<TItem> where TItem : FileLibraryItem, new()
{
    public readonly FileLibrary<TItem> Library;
    public readonly string Path;
    public readonly string Directory;

    public FileLibrarian(FileLibrary<TItem> library, string path)
    {
        Library = library;
        Path = path;
        Directory = System.IO.Path.GetDirectoryName(path);
    }

    public static FileLibrarian<TItem> ReadLibraryFile(string path)
    {
        // FromJson gives null for empty or unparsable text, so a missing or broken library starts
        // empty and is replaced at the next write.
        FileLibrary<TItem> fileLibrary = FileLibrary<TItem>.FromJson(FileUtilities.ReadAllText(path));
        if (fileLibrary == null)
        {
            fileLibrary = new FileLibrary<TItem>();
        }
        return new FileLibrarian<TItem>(fileLibrary, path);
    }

    public void WriteLibraryFile()
    {
        FileUtilities.WriteAllText(Path, Library.ToJson());
    }

    public string GetAbsolutePath(string relativePath)
    {
        return System.IO.Path.Combine(Directory, relativePath);
    }

    public string GetAbsolutePath(string relativeDirectory, string fileName)
    {
        return System.IO.Path.Combine(Directory, relativeDirectory, fileName);
    }

    public bool TryGetState(string itemPath, out FileLibraryItemState<TItem> state)
    {
        return TryGetState(itemPath, null, out state);
    }

    public bool TryGetState(string itemPath, string relativePath, out FileLibraryItemState<TItem> state)
    {
        if (!Library.TryGet(itemPath, out TItem item))
        {
            state = default(FileLibraryItemState<TItem>);
            return false;
        }
        state = CreateState(item, relativePath);
        return true;
    }

    public FileLibraryItemState<TItem> GetState(string itemPath, string relativePath = null)
    {
        // Unlike TryGetState, an unknown path gets a new item in memory; it reaches disk only when
        // the library file is written.
        TItem item = Library.GetOrCreate(itemPath);
        return CreateState(item, relativePath);
    }

    private FileLibraryItemState<TItem> CreateState(TItem item, string relativePath = null)
    {
        // Plain concatenation, not a path join: relativePath must carry its own separator, and
        // null adds nothing.
        string absolutePath = GetAbsolutePath(item.Path + relativePath);
        // Example: DateModified 10:00 UTC and file written 09:55 gives true; written at 10:00 or
        // later gives false.
        var isOutOfDate = FileUtilities.GetLastWriteTimeUtc(absolutePath) < item.DateModified;
        return new FileLibraryItemState<TItem>(item, absolutePath, isOutOfDate);
    }

    public void OnItemModified(TItem item, bool writeLibraryFile = true)
    {
        item.DateModified = DateTime.UtcNow;
        foreach (string relativeFilePath in item.EnumerateFiles())
        {
            string absoluteFilePath = GetAbsolutePath(relativeFilePath);
            if (File.Exists(absoluteFilePath))
            {
                FileUtilities.SetLastWriteTimeUtc(absoluteFilePath, item.DateModified);
            }
        }
        // Registers the item under its Path, so an item not yet in the library is added and saved.
        Library.PathToFile[item.Path] = item;
        if (writeLibraryFile)
        {
            WriteLibraryFile();
        }
    }
}
