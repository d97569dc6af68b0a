/*
 * Shows either the DevConsoleLog entries or the current selection grouped by type name, chosen
 * from a dropdown, in a recycling list filtered by a search field. RefreshContent rebuilds
 * RootMessages for the chosen mode. RefreshList then flattens each root and its child lines into
 * Items, applying the search, and resizes the list. OnItemCallback binds rows by index into Items.
 * A change to either the selection or the log rebuilds the content, whichever mode is shown.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Displays information based on the type of log view. Also has the ability to filter results via search.
/// Search happens when the log is repopulated and NOT when new messages are appended, as that would be expensive.
/// </summary>
public class DevConsoleView : MonoBehaviour, IDevConsoleView
{
    enum DevType
    {
        Log,
        Selection,
    }

    [field: Header("Dropdowns")]
    [field: SerializeField]
    public TMP_Dropdown DevTypeDropdown { get; private set; }

    [field: Header("Recyling List")]
    [field: SerializeField]
    public RecyclingListView ListView { get; private set; }

    [field: Header("Toggle")]
    [field: SerializeField]
    public Toggle LogEventToggle { get; private set; }

    [field: Header("Search Input")]
    [field: SerializeField]
    public TMP_InputField InputField { get; private set; }

    [Inject] private readonly DevConsoleLog DevLogData;
    [Inject] private readonly ISelection Selection;

    public List<DevConsoleData> Items = new List<DevConsoleData>();
    public List<DevConsoleRootData> RootMessages = new List<DevConsoleRootData>();

    private DevType _currentType;
    private WordFilter Search { get; set; }

    public bool IsVisible
    {
        // Comparing this with null uses Unity's destroyed-object check, so a destroyed view reads
        // as hidden instead of failing on gameObject.
        get => this != null && gameObject.activeSelf;
        set
        {
            if (IsVisible != value)
            {
                SetVisible(value);
            }
        }
    }

    protected virtual void Awake()
    {
        // Log Event Toggle
        LogEventToggle.isOn = IEventService.LogEvents.Value;
        LogEventToggle.onValueChanged.AddListener((isOn) =>
        {
            IEventService.LogEvents.Value = isOn;
        });

        // Search Input
        InputField.onValueChanged.AddListener(OnSearchChanged);

        // Dev Type Dropdown
        DevTypeDropdown.ClearOptions();
        // The options come from DevType's names in declaration order, which OnDevTypeDropdown
        // relies on when it maps index 0 to Log and 1 to Selection.
        DevTypeDropdown.AddOptions(EnumNames<DevType>.Names);
        DevTypeDropdown.onValueChanged.AddListener(OnDevTypeDropdown);

        // List
        ListView.ItemCallback = OnItemCallback;

        // Watch for new content.
        Selection.OnCollectionModified += RefreshContent;
        DevLogData.OnCollectionModified += RefreshContent;
    }

    /// <summary>
    /// Removes callbacks.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Removes the handlers added in Awake so that the selection and log stop calling
        // RefreshContent on a destroyed view.
        Selection.OnCollectionModified -= RefreshContent;
        DevLogData.OnCollectionModified -= RefreshContent;
    }

    public void SetVisible(bool show)
    {
        gameObject.SetActive(show);
    }

    private void OnSearchChanged(string value)
    {
        // Only the flat list is rebuilt here; RootMessages stays as last built.
        Search = value;
        RefreshList();
    }

    private void OnDevTypeDropdown(int index)
    {
        switch (index)
        {
            case 0:
                _currentType = DevType.Log;
                break;
            case 1:
                _currentType = DevType.Selection;
                break;
        }

        RefreshContent();
    }

    /// <summary>
    /// Re-initializes the list and its content.
    /// </summary>
    private void RefreshContent()
    {
        RootMessages.Clear();
        switch (_currentType)
        {
            case DevType.Log:
                SetLogContent();
                break;
            case DevType.Selection:
                SetSelectionContent();
                break;
        }

        RefreshList();
    }

    private void RefreshList()
    {
        SetContent();
        // The row count must match Items before the refresh, so that every index the list asks for
        // is valid in OnItemCallback.
        ListView.RowCount = Items.Count;
        ListView.Refresh(0, Items.Count);
    }

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        var listItem = item as DevConsoleLogItem;
        var data = Items[index];
        listItem.Set(data);
    }

    /// <summary>
    /// Groups selected items together for inspecting.
    /// </summary>
    private void SetSelectionContent()
    {
        // Groups keep the order in which their first member appears in the selection, and each
        // member becomes a child line showing its SelectableName.
        var grouped = Selection.GroupBy(obj => obj.GetType().Name).Where(group => group.Any()).ToList();
        foreach (var group in grouped)
        {
            var devData = new DevConsoleRootData(group.Key, LogType.Log);
            foreach (var obj in group)
            {
                devData.Lines.Add(new DevConsoleData(obj.SelectableName));
            }
            RootMessages.Add(devData);
        }
    }

    private void SetLogContent()
    {
        // ToList copies the log into a separate list, so later log changes only appear after the
        // next rebuild.
        RootMessages = DevLogData.ToList();
    }

    /// <summary>
    /// The content based on the type selected.
    /// </summary>
    private void SetContent()
    {
        Items.Clear();
        foreach (var root in RootMessages)
        {
            // A root is kept when search is off or its message matches. Failing that, it is still
            // kept when any child line matches, and then all its lines are shown. For example,
            // searching "error" keeps a root "Load failed" whose second line contains "Error".
            bool isValid = !Search.IsActive || Search.Allows(root.Message, ignoreCase: true);
            if (!isValid)
            {
                isValid = root.Lines.Any(line => Search.Allows(line.Message, ignoreCase: true));
            }

            if (isValid)
            {
                Items.Add(root);
                Items.AddRange(root.Lines);
            }
        }
    }
}
