/*
 * Shows the Brimeto Connect import browser, taking its sign-in state, current listing, breadcrumb
 * and loading callbacks from IBrimetoViewController. Sign-in changes switch between a Sign In-only
 * empty menu and a name-sorted listing with folders first. While signed in, listing changes queue
 * one deferred rebuild through DelayCall. A single selected folder is entered rather than kept
 * selected, and navigating resets the word filter and the selection. Dispose removes the event
 * handlers added here.
 */
using System;

/// <summary>
/// Works the same way as the BIM 360 menu, but for Brimeto Connect. Models have no version
/// subtitle.
/// </summary>
public class BrimetoImportMenuController : SelectableMenuController
{
    public readonly ImportMenuIcons Icons;
    public readonly IBrimetoViewController BrimetoViewController;

    public BrimetoImportMenuController(ImportMenuIcons icons, ISelectableMenuData model, ISelection selection,
        ISelectionTypeController selectionTypeController,
        IBrimetoViewController brimetoViewController) : base(model, selection,
        selectionTypeController)
    {
        Icons = icons;
        BrimetoViewController = brimetoViewController;

        // Every later sign-in change swaps the menu contents without creating a new controller.
        BrimetoViewController.SignedIn.OnValueChangedTo += SetContentState;
        BrimetoViewController.OnBreadCrumbed += ResetSelection;
        // These callbacks let the view controller drive Model.IsLoading around its own loading.
        BrimetoViewController.SetPreAndPostLoadingAction(() => Model.IsLoading.Value = true,
            () => Model.IsLoading.Value = false);

        // Sets up the initial state, since the event fires only on changes.
        SetContentState(BrimetoViewController.SignedIn.Value);
    }

    public override void Dispose()
    {
        base.Dispose();

        BrimetoViewController.SignedIn.OnValueChangedTo -= SetContentState;
        // Safe to run even if signed out, because removing an absent handler is a no-op.
        BrimetoViewController.CurrentImportables.OnCollectionModified -= DelayedRefresh;
        BrimetoViewController.OnBreadCrumbed -= ResetSelection;
    }

    private void SetContentState(bool isSignedIn)
    {
        if (isSignedIn)
        {
            InitializeSignedInContent();
        }
        else
        {
            InitializeSignedOutContent();
        }
    }

    private void InitializeSignedOutContent()
    {
        // Unsubscribes and cancels any queued refresh first, so stale items cannot reappear after
        // sign-out.
        BrimetoViewController.CurrentImportables.OnCollectionModified -= DelayedRefresh;
        DelayCall.UniqueCalls.Remove(RefreshItems);
        Model.IsLoading.Value = false;
        Model.IsWordFilterEnabled.Value = false;
        BrimetoViewController.SetBreadCrumbActive(false);
        // Builds the Sign In action, because SignedIn.Value is false at this point.
        InitializeActions();
        Model.Sorters.Clear();
        // Must precede ClearItems, since it matches selected importables against the current
        // listing and leaves other selections in place.
        ClearSelection();
        ClearItems();
        Model.Items.Clear();
    }

    private void ClearSelection()
    {
        Selection.RemoveWhere(selected

            => selected is Importable selectedImportable
               && BrimetoViewController.CurrentImportables.Contains(selectedImportable));
    }

    private void InitializeSignedInContent()
    {
        // The listing only drives refreshes while signed in.
        BrimetoViewController.CurrentImportables.OnCollectionModified += DelayedRefresh;
        BrimetoViewController.SetBreadCrumbActive(true);
        Model.IsWordFilterEnabled.Value = true;
        InitializeActions();
        // Sorters were cleared on sign-out, so they are recreated here; if they are still present,
        // the early return leaves them unchanged.
        InitializeSorters();
        DelayedRefresh();
    }

    private void ResetSelection()
    {
        // The empty word filter makes the whole new listing visible.
        Model.WordFilter.Value = new WordFilter("");
        Selection.Clear();
    }

    private void InitializeActions()
    {

        // Reads sign-in state at call time, so the label always matches the current state.
        NamedAction signInOut = BrimetoViewController.SignedIn.Value
            ? new NamedAction("Sign Out", BrimetoViewController.SignOut)
            : new NamedAction("Sign In", BrimetoViewController.SignIn);

        Model.Actions.SetContents(new[] { signInOut }, false);
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        // Both the ascending and descending comparisons keep folders on top.
        var nameSortA_Z = new MenuComparer("A-Z",
                                           CompareFoldersFirst((a, b) => NaturalComparer.Compare(a.Name, b.Name)),
                                           CompareFoldersFirst((a, b) => NaturalComparer.Compare(b.Name, a.Name)));

        Model.Sorters.SetContents(new[] { nameSortA_Z }, false);
    }

    /// <summary>
    /// Sorts any folder ahead of any non-folder and defers to the given comparison only for like
    /// pairs. A folder against a model returns -1, and a model against a folder returns 1.
    /// </summary>
    public Comparison<SelectableMenuItemData> CompareFoldersFirst(Comparison<SelectableMenuItemData> comparison)
    {
        return (a, b) =>
               {
                   bool aFolder = a.Selectable is ImportableFolder;
                   bool bFolder = b.Selectable is ImportableFolder;

                   if (aFolder)
                   {
                       if (!bFolder)
                       {
                           return -1;
                       }
                   }
                   else if (bFolder)
                   {
                       return 1;
                   }

                   return comparison.Invoke(a, b);
               };
    }

    private void DelayedRefresh()
    {
        // Repeated modifications before the deferred call runs still produce one RefreshItems.
        DelayCall.AddUnique(RefreshItems);
    }

    private void RefreshItems()
    {
        // Each refresh discards old items and rebuilds from CurrentImportables.
        ClearItems();

        foreach (Importable importable in BrimetoViewController.CurrentImportables)
        {
            AddItem(importable);
        }

        Model.Items.SetContents(Items, false);
    }

    private void AddItem(Importable selectable)
    {
        IThumbnail thumbnail = null;

        if (selectable is ImportableModelBrimeto model)
        {
            thumbnail = model.Thumbnail;
        }

        // The subtitle is null for every item, and IsSelected keeps prior selection state visible.
        var data = new SelectableMenuItemData(thumbnail, selectable.Name, null, selectable, IsSelected(selectable));

        // Folders get the folder icon; anything else gets the file icon.
        data.Icon.Value = selectable is ImportableFolder ? Icons.Folder : Icons.File;
        data.OnClick += OnDataClick;
        data.OnDoubleClick += OnDataDoubleClick;

        Items.Add(data);
    }

    /// <summary>
    /// When exactly one listed folder is selected, it is opened and base handling is skipped. In
    /// every other case, listed folders are removed from the selection before base runs.
    /// </summary>
    protected override void OnSelectionModified()
    {
        // If a single folder is selected, access the folder and don't select it
        if (Selection.Count == 1 && Selection.TryGetFirst(out ISelectable selected))
        {
            // Only folders in the current listing count; folders selected from elsewhere are left
            // as they are.
            if (selected is ImportableFolder folder
                && BrimetoViewController.CurrentImportables.Contains(folder))
            {
                OpenFolder(folder);
                return;
            }
        }

        // Remove any selected folder
        Selection.RemoveWhere(selectable
                                  => selectable is ImportableFolder folder
                                     && BrimetoViewController.CurrentImportables.Contains(folder));

        base.OnSelectionModified();
    }

    private void OpenFolder(ImportableFolder folder)
    {
        BrimetoViewController.AccessFolder(folder);
        // Also clears the folder selection that triggered the navigation.
        ResetSelection();
    }
}
