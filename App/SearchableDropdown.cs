/*
 * Turns a text input into a filterable dropdown. SetValues stores a copy of the options, and each
 * edit filters them with WordFilter into the matching strings plus their original indices. A
 * recycling list view draws the current filtered rows. Picking a row, submitting while
 * OverrideInput is set, or clearing all end in the private SetSelectedValue, which stores the
 * selection, raises the three change events and hides the list. While the list is open, an
 * invisible full-screen button drawn just under it catches outside clicks and restores the last
 * selected text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DefaultExecutionOrder(-1000)] // Ensure Awake is called before accessing blocker
public class SearchableDropdown : MonoBehaviour
{
    public event Action<string, int> OnValueChanged = delegate { };

    public event Action<string> OnTextChanged = delegate { };

    public event Action<int> OnIndexChanged = delegate { };

    public TMP_InputField Input => _input;

    public string SelectedValue { get; private set; }

    public int SelectedValueIndex { get; private set; }

    public IReadOnlyList<string> AllValues => _allValues;

    [SerializeField]
    private TMP_InputField _input;

    [SerializeField]
    private TextMeshProUGUI _inputPlaceholder;

    [SerializeField]
    private Canvas _onTopCanvas;

    [SerializeField]
    private int _onTopSortingOrder = 3000;

    [SerializeField]
    private Button _clearButton;

    [SerializeField]
    private RecyclingListView _listView;

    private Button _blocker;

    /// <summary>
    /// Copy of the values passed to SetValues; it stays null until then, which the public selection
    /// setters check before doing anything.
    /// </summary>
    private List<string> _allValues;

    /// <summary>
    /// With no filter this is the same reference as _allValues; with a filter it is
    /// _filteredValuesTemp. List rows index into it.
    /// </summary>
    private List<string> _filteredValues;

    private List<string> _filteredValuesTemp = new List<string>(); // Used to eliminate List allocation

    /// <summary>
    /// _filteredIndices[i] is the position in _allValues of _filteredValues[i]. It is empty when no
    /// filter is active, and then row and original index are the same.
    /// </summary>
    private List<int> _filteredIndices = new List<int>();

    /// <summary>
    /// When true, text that is not among the values is still accepted on submit or through
    /// SetSelectedValue(string), with index -1; when false, submit puts the last selection back.
    /// </summary>
    public bool OverrideInput;

    public bool IsInteractable
    {
        get => _input.interactable;
        set
        {
            _input.SetInteractable(value);
            _clearButton?.SetInteractable(value);
        }
    }

    /// <summary>
    /// Leaves nothing selected (index -1, value null). A null placeHolder keeps the current
    /// placeholder text.
    /// </summary>
    public void SetValues(IReadOnlyList<string> values, string placeHolder = "Search...")
    {
        _input.text = string.Empty;
        _allValues = values.ToListNew();
        ResetFilter();
        if (placeHolder != null) _inputPlaceholder.text = placeHolder;
        SelectedValueIndex = -1;
        SelectedValue = null;
        HideList();
    }

    public void SetSelectedValue(string value)
    {
        if (_allValues == null) return;
        // IndexOf returns the first match, so with duplicate strings the lowest index is selected.
        int i = _allValues.IndexOf(value);
        if (i > -1)
        {
            SetSelectedValue(value, i);
        }
        else if (OverrideInput)
        {
            SetSelectedValue(value, -1);
        }
    }

    public void SetSelectedValue(int index)
    {
        if (_allValues == null) return;
        // An out-of-range index is ignored, without events.
        if (index > -1 && index < _allValues.Count) SetSelectedValue(_allValues[index], index);
    }

    private void ResetFilter()
    {
        // Aliases the full list rather than copying it. The temp lists are emptied so the next
        // filter starts clean.
        _filteredValues = _allValues;
        _filteredValuesTemp.Clear();
        _filteredIndices.Clear();
    }

    /// <summary>
    /// The events fire in a fixed order (value with index, then text, then index). The hide that
    /// follows also resets the filter.
    /// </summary>
    private void SetSelectedValue(string value, int index)
    {
        SelectedValue = value;
        _input.text = value;
        SelectedValueIndex = index;
        OnValueChanged(value, index);
        OnTextChanged(value);
        OnIndexChanged(index);
        HideList();
    }

    public void DropdownChanged(int filteredIndex)
    {
        // filteredIndex is a list row, and the filter maps it back to a position in _allValues.
        // For example, if only "Fest" at index 2 passed the filter, row 0 becomes index 2.
        if (filteredIndex > -1 && filteredIndex < _filteredValues.Count)
        {
            string name = _filteredValues[filteredIndex];
            // When no filter is active, _filteredIndices is empty and the row is already the
            // original index, so the mapping is skipped.
            if (filteredIndex < _filteredIndices.Count)
                filteredIndex = _filteredIndices[filteredIndex];

            SetSelectedValue(name, filteredIndex);
        }
        else
        {
            HideList();
        }
    }

    protected virtual void Awake()
    {
        // _blocker doubles as the already-initialised flag, so the later calls from HideList
        // register no duplicate listeners.
        if (_blocker == null)
        {
            _input.onValueChanged.AddListener(InputChanged);
            _input.onEndEdit.AddListener(input =>
            {
                // A cancelled edit drops focus and restores the text of the last selection.
                if (_input.wasCanceled)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    _input.text = SelectedValue;
                    HideList();
                }
            });
            _input.onSubmit.AddListener(input =>
            {
                EventSystem.current.SetSelectedGameObject(null);
                if (OverrideInput)
                {
                    // Text that is not in the list is selected with index -1; if SetValues has not
                    // run yet, the ?? also yields -1.
                    SetSelectedValue(input, _allValues?.IndexOf(input) ?? -1);
                }
                else
                {
                    _input.text = SelectedValue;
                    HideList();
                }
            });
            _input.onSelect.AddListener(_ => ShowList());
            // The clear button stays hidden until InputChanged sees an active filter.
            _clearButton?.gameObject.SetActive(false);
            _clearButton?.onClick.AddListener(ClearDropdownInput);
            _blocker = CreateBlocker();
            _blocker.onClick.AddListener(() =>
            {
                EventSystem.current.SetSelectedGameObject(null); // Unselect the input field
                _input.text = SelectedValue;
                HideList();
            });
            // _blocker is already assigned at this point, so the Awake call inside HideList
            // returns at once instead of recursing.
            HideList();
        }
    }

    private void OnDestroy()
    {
        // The blocker is parented to the root canvas, not to this object, so it must be destroyed
        // separately.
        if (_blocker) Destroy(_blocker.gameObject);
    }

    public void ClearDropdownInput() => SetSelectedValue( null , -1);

    // Create a canvas with a raycast-blocker, and parent it to the top canvas
    private Button CreateBlocker()
    {
        List<Canvas> list = new List<Canvas>();
        gameObject.GetComponentsInParent<Canvas>(false, list);
        // GetComponentsInParent lists canvases from this object upward, so the last entry is the
        // outermost one. The loop prefers the first root canvas found. At least one active parent
        // Canvas is required.
        Canvas topCanvas = list[list.Count - 1];
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].isRootCanvas)
            {
                topCanvas = list[i];
                break;
            }
        }
        GameObject blocker = new GameObject(gameObject.name + "-Blocker");
        RectTransform rect = blocker.AddComponent<RectTransform>();
        rect.SetParent(topCanvas.transform, false);
        // Stretched anchors with a zero sizeDelta make the blocker cover the whole root canvas.
        rect.anchorMin = Vector3.zero;
        rect.anchorMax = Vector3.one;
        rect.sizeDelta = Vector2.zero;
        Canvas canvas = blocker.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingLayerID = _onTopCanvas.sortingLayerID;
        // One below the list's order, so the blocker covers everything except the raised list;
        // with the default 3000 it draws at 2999.
        canvas.sortingOrder = _onTopSortingOrder - 1;
        blocker.AddComponent<GraphicRaycaster>();
        Image image = blocker.AddComponent<Image>();
        // The fully transparent Image still receives raycasts, which gives the Button a clickable
        // area.
        image.color = Color.clear;
        return blocker.AddComponent<Button>();
    }

    private void ShowList()
    {
        _onTopCanvas.overrideSorting = true;
        _onTopCanvas.sortingOrder = _onTopSortingOrder;
        _blocker.gameObject.SetActive(true);
        _listView.gameObject.SetActive(true);
        RefreshList();
    }

    private void RefreshList()
    {
        // The row callback is assigned only once, on the first refresh.
        _listView.ItemCallback ??= ItemCallback;
        // Before SetValues the list shows zero rows.
        _listView.RowCount = _filteredValues?.Count ?? 0;
        _listView.Refresh();
    }

    private void ItemCallback(RecyclingListViewItem item, int index)
    {
        if (item is SearchableDropdownItem dropdownItem)
        {
            string text = _filteredValues[index];
            // The highlight compares original indices, so the selected value stays marked while
            // the list is filtered.
            int colorIndex = _filteredIndices.IsNullOrEmpty() == false ? _filteredIndices[index] : index;
            // Clear runs first and SetOnClick last because SetIsSelected changes the toggle, whose
            // listener would otherwise run a stale click action.
            dropdownItem.Clear();
            dropdownItem.SetText(text);
            dropdownItem.SetIsSelected(SelectedValueIndex == colorIndex);
            // Captures the row index, which DropdownChanged maps back through the filter.
            dropdownItem.SetOnClick(() => DropdownChanged(index));
        }
    }

    private void HideList()
    {
        // Performs setup if it has not happened yet, for example when SetValues runs before this
        // object's own Awake. After that it does nothing.
        Awake();
        _listView.ScrollToRow(0);
        _onTopCanvas.overrideSorting = false;
        _listView.gameObject.SetActive(false);
        _blocker.gameObject.SetActive(false);
        // Because of this reset, the next time the list opens it shows every value until the text
        // changes.
        ResetFilter();
    }

    // We have no built-in option to search on text-change, so search through all values on change
    private void InputChanged(string inputValue)
    {
        // Each edit starts from the full list, so the filter always scans all values rather than
        // narrowing the previous result.
        ResetFilter();
        WordFilter filter = new WordFilter(inputValue);
        if (filter.IsActive && _allValues.IsNullOrEmpty() == false)
        {
            for (int i = 0; i < _allValues.Count; i++)
            {
                string value = _allValues[i];
                if (filter.Allows(value, true))
                {
                    _filteredValuesTemp.Add(value);
                    _filteredIndices.Add(i);
                }
            }
            // The reused temp list avoids allocating on each keystroke; ResetFilter empties it
            // before it is refilled.
            _filteredValues = _filteredValuesTemp;
        }
        // Typing while the list is closed also opens it.
        if (_blocker.gameObject.activeSelf && _listView.gameObject.activeSelf)
        {
            RefreshList();
        }
        else
        {
            ShowList();
        }
        // The clear button is visible only while the filter is active.
        _clearButton?.gameObject.SetActive(filter.IsActive);
    }
}
