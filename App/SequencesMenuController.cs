/*
 * Lists every sequence as a single-selection menu item subtitled with its readable creation time,
 * with one create action, name and creation-date sorters, and a creator dropdown. The items are
 * rebuilt whenever the sequence collection is modified. Double-clicking an item opens the sequence
 * editor tab and makes that sequence active. New sequences get unique names from MakeUniqueName,
 * which shares a creation index that is kept between calls.
 */
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using System.Linq;
using WinDocky;


public class SequencesMenuController : SelectableMenuController
{
    #region Injected Data
    public readonly ISequencesDataController DataController;
    public readonly IActiveSequence ActiveSequence;
    #endregion


    public override bool SupportsMultiSelection => false;


    /// <summary>
    /// Passed by ref to MakeUniqueName, so the index carries over between creations for the life of
    /// this controller.
    /// </summary>
    int _lastCreationIndex;


    public SequencesMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, 
        ISequencesDataController dataController, IActiveSequence activeSequence)
        : base(model, selection, selectionTypeController)
    {
        // Setup Injected Variables
        DataController = dataController;
        ActiveSequence = activeSequence;

        // Setup Menu Data Changes
        DataController.Sequences.OnCollectionModified += RefreshItems;

        // Setup Menu Data
        InitializeActions();
        InitializeSorters();
        InitializeDropdowns();
        RefreshItems();
    }

    public override void Dispose()
    {
        base.Dispose();

        DataController.Sequences.OnCollectionModified -= RefreshItems;
    }


    void InitializeActions()
    {
        var createNamedAction = new NamedAction("Create New Sequence", CreateNewSequence);
        FeatureEnforcer.Enforce(Features.Sequences, ref createNamedAction);

        Model.Actions.SetContents(new NamedAction[]
        {

            createNamedAction
        }, false);
    }


    void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
            return;

        var nameSorter = MenuComparer.CreateNameComparer();
        // Sorts in ascending order of creationTimestamp through CompareTo.
        var creationDateSorter = MenuComparer.Create<Sequence>("Date Created",
            (a, b) => a.creationTimestamp.CompareTo(b.creationTimestamp));

        Model.Sorters.SetContents(new MenuComparer[]
        {
            nameSorter,
            creationDateSorter
        }, false);
    }

    void InitializeDropdowns()
    {
        if (Model.Dropdowns.Count > 0)
            return;

        // Groups items by creatorId; an item that is not a Sequence, or has a null creatorId,
        // falls under "Unknown".
        var creatorFilter = new DropdownFilter("User", item => (item.Selectable as Sequence)?.creatorId ?? "Unknown");

        Model.Dropdowns.SetContents(new DropdownFilter[]
        {
            creatorFilter
        }, false);
    }


    void CreateNewSequence()
    {
        // The names to avoid are taken from the values of the existing sequences.
        string newName = "Sequence".MakeUniqueName(DataController.Sequences.Select(x => x.Value.name), ref _lastCreationIndex);

        // No item is added here; the list changes only when RefreshItems runs on the collection's
        // OnCollectionModified event.
        DataController.Create(newName);
    }


    void RefreshItems()
    {
        ClearItems();

        foreach (var sequence in DataController.Sequences.Values)
        {
            AddItem(sequence);
        }

        Model.Items.SetContents(Items, false);
    }
    void AddItem(Sequence sequence)
    {
        // Seeding with IsSelected keeps the current selection across rebuilds.
        var data = new SelectableMenuItemData(sequence.name, sequence.ReadableCreationTimestamp, sequence, IsSelected(sequence));
        data.OnClick += OnDataClick;
        data.OnDoubleClick += (selectableItem) =>
        {
            OnDataDoubleClick(selectableItem);

            // The editor tab is opened before the sequence is made active.
            SequenceEditorTab.Open();
            ActiveSequence.Value = sequence;
        };

        Items.Add(data);
    }
}
