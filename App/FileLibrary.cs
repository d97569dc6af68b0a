/*
 * Stores library items as a "files" array in JSON and serves them through a dictionary keyed by
 * path, built lazily on first use. ToJson copies the dictionary back into the array, sorted,
 * before serializing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

[Serializable]
public class FileLibrary<TItem> where TItem : FileLibraryItem, new()
{
    [JsonProperty("files")]
    private TItem[] _files;
    [JsonIgnore]
    private Dictionary<string, TItem> _pathToFile;
    [JsonIgnore]
    public Dictionary<string, TItem> PathToFile
    {
        get
        {
            Deserialize();
            return _pathToFile;
        }
    }

    private void Deserialize()
    {
        // Built once: later edits go through the dictionary, and _files is refreshed from it only
        // by ToJson.
        if (_pathToFile != null)
        {
            return;
        }
        _pathToFile = new Dictionary<string, TItem>();
        if (_files == null)
        {
            return;
        }
        for (int i = 0; i < _files.Length; i++)
        {
            TItem file = _files[i];
            // Items with no path are dropped; for a repeated path the later entry wins.
            if (!string.IsNullOrEmpty(file.Path))
            {
                _pathToFile[file.Path] = file;
            }
        }
    }

    public bool TryGet(string path, out TItem item)
    {
        Deserialize();
        return _pathToFile.TryGetValue(path, out item);
    }

    public TItem GetOrCreate(string path)
    {
        Deserialize();
        if (!_pathToFile.TryGetValue(path, out TItem item))
        {
            item = new TItem()
            {
                Path = path,
            };
            _pathToFile.Add(path, item);
        }
        return item;
    }

    public bool Remove(string path)
    {
        Deserialize();
        return _pathToFile.Remove(path);
    }

    public string ToJson()
    {
        // If no lookup ever ran, the array is written exactly as it was loaded.
        if (_pathToFile != null)
        {
            if (_files == null || _files.Length != _pathToFile.Count)
            {
                _files = new TItem[_pathToFile.Count];
            }
            _pathToFile.Values.CopyTo(_files, 0);
            // Sorts with FileLibraryItem.CompareTo, ordinal by path, so output order does not
            // depend on dictionary order.
            Array.Sort(_files);
        }
        return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
        {
            Culture = CultureInfo.InvariantCulture
        });
    }

    public static FileLibrary<TItem> FromJson(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<FileLibrary<TItem>>(json);
        }
        catch (Exception ex)
        {
            // Bad JSON is logged and treated like empty input.
            Log.Exception(ex);
            return null;
        }
    }
}
