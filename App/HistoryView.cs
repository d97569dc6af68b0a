/*
 * Drives a history list panel. Three sort buttons each cycle through three states and raise
 * OnSortHistory with all three counters, and the input field raises OnFilterHistory with typed
 * text. Item views and filter-chip views are cloned from hidden templates under their content
 * roots. The filter panel's visibility follows how many children the filter content holds.
 */
using System;
using Deets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Zenject;

public class HistoryView : MonoBehaviour, IHistoryView
{
    [SerializeField]
    HistoryItemView _historyItemTemplate;
    [SerializeField]
    RectTransform _historyRootContent;
    [SerializeField]
    GameObject _filterItemsPanel;
    [SerializeField]
    HistoryFilterItemView _historyFilterItemTemplate;
    [SerializeField]
    RectTransform _historyFilterRootContent;
    [SerializeField]
    TMP_Text _descriptionText;
    [SerializeField]
    Button _sortObjectType, _sortObjectId, _sortEventPath;
    [SerializeField]
    Image sortObjectTypeImage;
    [SerializeField]
    Image sortObjectIdImage;
    [SerializeField]
    Image sortEventPathImage;
    [SerializeField]
    TMP_InputField _inputField;

    [Inject] IHistoryController _historyController;
    /// <summary>
    /// Events start with empty handlers so they can be raised without a null check.
    /// </summary>
    public event Action OnHistoryAdd = () => { };
    public event Action<int, int, int> OnSortHistory = (a,b,c) => { };
    public event Action<string> OnFilterHistory = (a) => { };
    /// <summary>
    /// Sort states per button, each 0, 1 or 2; all three are sent together on any sort click.
    /// </summary>
    private int _objectTypeCount, _objectIdCount, _eventPathCount;

    void Awake()
    {
        sortObjectTypeImage.enabled = false;
        sortObjectIdImage.enabled = false;
        sortEventPathImage.enabled = false;
        _historyItemTemplate.gameObject.SetActive(false);
        _historyFilterItemTemplate.gameObject.SetActive(false);
        SetFilterPanel();
        _sortObjectType.onClick.AddListener(() =>
        {
            IncrementButton(ref _objectTypeCount, sortObjectTypeImage);
            OnSortHistory(_objectTypeCount, _objectIdCount, _eventPathCount);
        });

        _sortObjectId.onClick.AddListener(() =>
        {
            IncrementButton(ref _objectIdCount, sortObjectIdImage);
            OnSortHistory(_objectTypeCount, _objectIdCount, _eventPathCount);
        });

        _sortEventPath.onClick.AddListener(() =>
        {
            IncrementButton(ref _eventPathCount, sortEventPathImage);
            OnSortHistory(_objectTypeCount, _objectIdCount, _eventPathCount);
        });

        _inputField.onEndEdit.AddListener(a =>
        {
            // Blank or whitespace input raises nothing; accepted text is cleared after the event.
            if (!string.IsNullOrWhiteSpace(_inputField.text))
            {
                OnFilterHistory(_inputField.text);
                _inputField.text = "";
            }
        });
    }

    /// <summary>
    /// Advances a sort state and updates its arrow: 1 shows it, 2 rotates it 180 degrees, and 0
    /// rotates it back and hides it, so a full cycle of three clicks returns the arrow to its
    /// starting orientation.
    /// </summary>
    void IncrementButton(ref int buttonNum, Image theImage)
    {
        buttonNum++;
        if (buttonNum == 3)
        {
            buttonNum = 0;
        }

        switch (buttonNum)
        {
            case 0:
                {          
                    theImage.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, 180));
                    theImage.enabled = false;
                }
                break;
            case 1:
                {
                    theImage.enabled = true;
                }
                break;
            case 2:
                {
                    theImage.enabled = true;
                    theImage.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, 180));
                }
                break;
        }

    }

    public void ChangeDescription(HistoryData historyData)
    {
        _descriptionText.text = historyData.Description;
    }
    
    public HistoryItemView AddHistoryItem(HistoryData data)
    {
        var itemUi = default(HistoryItemView);
        // The template is switched on only for the copy so the clone starts active, then hidden
        // again so the template never shows in the list.
        _historyItemTemplate.gameObject.SetActive(true);
        itemUi = Instantiate(_historyItemTemplate, _historyRootContent);
        itemUi.SetData(data);
        _historyItemTemplate.gameObject.SetActive(false);
        
        return itemUi;
    }

    public HistoryFilterItemView AddFilterView(string filterWord)
    {
        var itemUi = default(HistoryFilterItemView);
        _historyFilterItemTemplate.gameObject.SetActive(true);
        itemUi = Instantiate(_historyFilterItemTemplate, _historyFilterRootContent);
        // Adding a filter always shows the filter panel, without the child-count check of
        // SetFilterPanel.
        _filterItemsPanel.SetActive(true);
        itemUi.FilterTerm = filterWord;
        _historyFilterItemTemplate.gameObject.SetActive(false);
      
        return itemUi;
    }

    public void SetFilterPanel()
    {
        // The panel stays hidden while the filter content has two children or fewer.
        if (_historyFilterRootContent.transform.childCount <= 2)
        {
            _filterItemsPanel.SetActive(false);
        }
        else
        {
            _filterItemsPanel.SetActive(true);
        }
    }
}
