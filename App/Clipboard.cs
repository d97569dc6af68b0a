/*
 * Mirrors the system copy buffer into typed clipboards. Each Clipboard<T> adds its singleton to
 * the shared list in its static constructor. Polling the buffer skips unchanged or empty text and
 * offers the rest to every registered clipboard. Each clipboard tries to read the text as JSON of
 * T. Setting Data writes indented JSON back to the buffer and raises OnDataChanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class Clipboard
{
    public static readonly List<IClipboard> Clipboards = new();
    public static string LastCopyBuffer { get; set; }

    public static void ReadCopyBuffer()
    {
        var data = GUIUtility.systemCopyBuffer;
        if (LastCopyBuffer == data)
        {
            return;
        }

        LastCopyBuffer = data;
        if (string.IsNullOrEmpty(LastCopyBuffer))
        {
            return;
        }

        foreach (var clipboard in Clipboards)
        {
            clipboard.Deserialize(LastCopyBuffer);
        }
    }

    public static void WriteCopyBuffer(string data)
    {
        var json = data;
        GUIUtility.systemCopyBuffer = json;
        LastCopyBuffer = json;
    }
}

public class Clipboard<T> : IClipboard
{
    /// <summary>
    /// The static constructor runs the first time Clipboard&lt;T&gt; is used, so a type that is
    /// never touched never receives pasted text.
    /// </summary>
    public static readonly Clipboard<T> Instance = new();
    private static T _data;

    public static T Data
    {
        get => _data;
        set
        {
            _data = value;
            Clipboard.WriteCopyBuffer(JsonConvert.SerializeObject(_data, Formatting.Indented));

            OnDataChanged?.Invoke();
        }
    }

    /// <summary>
    /// Because the field is static, each closed type T keeps its own last-seen text.
    /// </summary>
    public static string LastCopyBuffer { get; set; }
    public static Action OnDataChanged;

    static Clipboard()
    {
        Clipboard.Clipboards.Add(Instance);
    }

    public static void ReadCopyBuffer()
    {
        Instance.Deserialize(GUIUtility.systemCopyBuffer);
    }

    public void Deserialize(string json)
    {
        if (LastCopyBuffer == json)
        {
            return;
        }

        LastCopyBuffer = json;
        if (string.IsNullOrEmpty(LastCopyBuffer))
        {
            return;
        }

        try
        {
            // The setter re-serializes the value and stores that text in Clipboard.LastCopyBuffer,
            // so the next poll sees it as unchanged. Text that cannot be read as T is ignored and
            // leaves Data as it was.
            Data = JsonConvert.DeserializeObject<T>(json);
        }
        catch
        {
        }
    }
}
