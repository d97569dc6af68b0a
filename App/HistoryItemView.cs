/*
 * Shows one history row: SetData stores the record and copies its type, id and event path to the
 * three labels, and a click on the row's Button raises OnChangeDescriptionBox with the row itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HistoryItemView : MonoBehaviour
{
    public event Action<HistoryItemView> OnChangeDescriptionBox = _ => { };

    public HistoryData historyData;

    Button _historyButton;

    public TMPro.TMP_Text objectTypeText;
    public TMPro.TMP_Text objectIdText;
    public TMPro.TMP_Text eventPathText;

    void OnEnable()
    {
        _historyButton = GetComponent<Button>();
        _historyButton.onClick.AddListener(() => OnChangeDescriptionBox(this));
    }

    public void SetData(HistoryData data)
    {
        historyData = data;
        objectTypeText.text = historyData.ObjectType;
        objectIdText.text = historyData.ObjectId;
        eventPathText.text = historyData.EventPath;
    }
}
