/*
 * One library entry: a path relative to the library folder and the time it was last changed,
 * stored as "path" and "date".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class FileLibraryItem : IComparable<FileLibraryItem>
{
    [JsonProperty("path")]
    public string Path;
    [JsonProperty("date")]
    public DateTime DateModified;

    public virtual int CompareTo(FileLibraryItem other)
    {
        return string.CompareOrdinal(Path, other.Path);
    }

    public virtual IEnumerable<string> EnumerateFiles()
    {
        yield return Path;
    }
}
