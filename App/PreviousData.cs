/*
 * Stores and reloads one JSON-serialized value of type T per request string inside a model folder,
 * naming each file by the Hash128 string of the request with a .json extension.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

public class PreviousData<T>
{
    public const string Extension = "json";

    private string GetPreviousDataPath(string modelFolder, string request)
    {
        var requestHash = Hash128.Compute(request).ToString();
        return Path.ChangeExtension(modelFolder + "/" + requestHash, Extension);
    }

    /// <summary>
    /// Returns false with default(T) when the file is absent or when reading or parsing throws; the
    /// exception is logged, not rethrown.
    /// </summary>
    public bool GetPreviousData(string modelFolder, string request, out T data)
    {
        string dataPath = GetPreviousDataPath(modelFolder, request);
        if (FileUtilities.Exists(dataPath))
        {
            try
            {
                string jsonDataString = FileUtilities.ReadAllText(dataPath);
                data = JsonConvert.DeserializeObject<T>(jsonDataString);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        data = default(T);
        return false;
    }

    public void WritePreviousData(string modelFolder, string request, T data)
    {
        // Creates the folder first so writing into a new model folder does not fail; an existing
        // folder is left as it is.
        Directory.CreateDirectory(modelFolder);
        var dataPath = GetPreviousDataPath(modelFolder, request);
        var jsonDataString = JsonConvert.SerializeObject(data);
        FileUtilities.WriteAllText(dataPath, jsonDataString);
    }
}
