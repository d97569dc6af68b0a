/*
 * Binds one DevConsoleData to a list row. The text is set on every call; a root message shows the
 * icon for its log type, and a child line shows the line marker.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Displays the text and image related to the log type
/// </summary>
public class DevConsoleLogItem : RecyclingListViewItem
{
    [field: Header("Text")]
    [field: SerializeField]
    public TMP_Text Text { get; private set; }

    [field: Header("Images")]
    [field: SerializeField]
    public GameObject Warning { get; private set; }

    [field: SerializeField]
    public GameObject Failed { get; private set; }

    [field: SerializeField]
    public GameObject Message { get; private set; }

    [field: SerializeField]
    public GameObject Line { get; private set; }

    public void Set(DevConsoleData data)
    {
        // All four markers are cleared first, so a row that is set again never keeps the icon from
        // its previous data.
        Warning.SetActive(false);
        Failed.SetActive(false);
        Message.SetActive(false);
        Line.SetActive(false);

        Text.text = data.Message;
        if (data is DevConsoleRootData rootMessage)
        {
            SetImage(rootMessage.LogType);
        }
        else
        {
            Line.SetActive(true);
        }
    }

    private void SetImage(LogType logType)
    {
        // Each Unity log type maps to one icon, with assert, error and exception sharing the
        // failure icon.
        switch (logType)
        {
            case LogType.Assert:
            case LogType.Error:
            case LogType.Exception:
                Failed.SetActive(true);
                break;
            case LogType.Warning:
                Warning.SetActive(true);
                break;
            case LogType.Log:
                Message.SetActive(true);
                break;
        }
    }
}
