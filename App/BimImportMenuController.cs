/*
 * Shows the BIM 360 import browser, with content driven by sign-in state from the BIM 360 view
 * controller. Signed out, the menu offers only a Sign In action and has no items, sorters or word
 * filter. Signed in, each change to CurrentImportables queues one deferred rebuild of the items,
 * which are sorted by name with folders first. Selecting a lone folder navigates into it instead
 * of selecting it. Opening a folder or using the breadcrumb clears the word filter and the
 * selection.
 */
using System;

public class BimImportMenuController : SelectableMenuController
{
    public readonly ImportMenuIcons Icons;
    public readonly IBim360ViewController Bim360ViewController;

    public BimImportMenuController(ImportMenuIcons icons, ISelectableMenuData model, ISelection selection,
                                   ISelectionTypeController selectionTypeController,
                                   IBim360ViewController bim360ViewController) : base(model, selection,
        selectionTypeController)
    {
        Icons = icons;
        Bim360ViewController = bim360ViewController;

        // SetContentState runs again on each later sign-in change, switching the menu's contents
        // in place.
        Bim360ViewController.SignedIn.OnValueChangedTo += SetContentState;
        Bim360ViewController.OnBreadCrumbed += ResetSelection;
        // Hands the view controller two callbacks that set Model.IsLoading, so the menu's loading
        // state follows the work it runs them around.
        Bim360ViewController.SetPreAndPostLoadingAction(() => Model.IsLoading.Value = true,
            () => Model.IsLoading.Value = false);

        // Applies the current state once, because the event reports only later changes.
        SetContentState(Bim360ViewController.SignedIn.Value);
    }

    public override void Dispose()
    {
        base.Dispose();

        Bim360ViewController.SignedIn.OnValueChangedTo -= SetContentState;
        // The subscription exists only while signed in, but removing a handler that was never
        // added does nothing.
        Bim360ViewController.CurrentImportables.OnCollectionModified -= DelayedRefresh;
        Bim360ViewController.OnBreadCrumbed -= ResetSelection;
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
        // Stops listening and drops any queued RefreshItems, so a pending refresh cannot refill
        // the list after sign-out.
        Bim360ViewController.CurrentImportables.OnCollectionModified -= DelayedRefresh;
        DelayCall.UniqueCalls.Remove(RefreshItems);
        Model.IsLoading.Value = false;
        Model.IsWordFilterEnabled.Value = false;
        Bim360ViewController.SetBreadCrumbActive(false);
        // SignedIn.Value is now false here, so InitializeActions builds the Sign In action.
        InitializeActions();
        Model.Sorters.Clear();
        // Runs before the items are cleared, because it needs CurrentImportables to find selected
        // entries from this listing; other selections are left alone.
        ClearSelection();
        ClearItems();
        Model.Items.Clear();
    }

    private void ClearSelection()
    {
        Selection.RemoveWhere(selected

            => selected is Importable selectedImportable
            && Bim360ViewController.CurrentImportables.Contains(selectedImportable));
    }

    private void InitializeSignedInContent()
    {
        // Subscribed only while signed in, so the listing is not rebuilt after sign-out.
        Bim360ViewController.CurrentImportables.OnCollectionModified += DelayedRefresh;
        Bim360ViewController.SetBreadCrumbActive(true);
        Model.IsWordFilterEnabled.Value = true;
        InitializeActions();
        // Sign-out clears the sorters, so this rebuilds them, while the early return keeps any
        // that are still present.
        InitializeSorters();
        DelayedRefresh();
    }

    private void ResetSelection()
    {
        // The empty filter lets every entry in the new listing show.
        Model.WordFilter.Value = new WordFilter("");
        Selection.Clear();
    }

    private void InitializeActions()
    {
        // Picks the action from the sign-in value at call time, so it is rebuilt on every state
        // change.
        var signInOut = Bim360ViewController.SignedIn.Value
            ? new NamedAction("Sign Out", Bim360ViewController.SignOut)
            : new NamedAction("Sign In", Bim360ViewController.SignIn);

        Model.Actions.SetContents(new[] { signInOut }, false);
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        // Both comparisons go through CompareFoldersFirst, so both directions keep folders first.
        var nameSortA_Z = new MenuComparer("A-Z"
                                         , CompareFoldersFirst((a, b) => NaturalComparer.Compare(a.Name, b.Name))
                                         , CompareFoldersFirst((a, b) => NaturalComparer.Compare(b.Name, a.Name)));

        Model.Sorters.SetContents(new[] { nameSortA_Z }, false);
    }

    /// <summary>
    /// Folders always sort before non-folders, and only two folders or two non-folders reach the
    /// wrapped comparison. For example, folder "B" against file "A" returns -1, so the folder comes
    /// first even though "A" precedes "B" by name.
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
        // AddUnique queues RefreshItems once, so a burst of collection changes causes a single
        // rebuild.
        DelayCall.AddUnique(RefreshItems);
    }
    private void RefreshItems()
    {
        // Rebuilds every item from the current listing rather than patching changes.
        ClearItems();

        foreach (var importable in Bim360ViewController.CurrentImportables)
        {
            AddItem(importable);
        }

        Model.Items.SetContents(Items, false);
    }

    private void AddItem(Importable selectable)
    {
        // Folders, and models with MaxVersionNumber of -1 or less, get an empty subtitle; a model
        // with 3 shows "Version 3".
        string subtitle = "";
        IThumbnail thumbnail = null;

        if (selectable is ImportableModelBim model)
        {
            if (model.MaxVersionNumber > -1)
            {
                subtitle = $"Version {model.MaxVersionNumber}";
            }

            thumbnail = model.Thumbnail;
        }

        // IsSelected carries existing selection state onto the rebuilt items.
        var data = new SelectableMenuItemData(thumbnail, selectable.Name, subtitle, selectable, IsSelected(selectable));

        // Every non-folder importable gets the file icon.
        data.Icon.Value = selectable is ImportableFolder ? Icons.Folder : Icons.File;
        data.OnClick += OnDataClick;
        data.OnDoubleClick += OnDataDoubleClick;
        
        Items.Add(data);
    }

    /// <summary>
    /// A lone selected folder in this listing is opened, and base handling is skipped. Otherwise,
    /// listed folders are dropped from the selection so that only models reach the base handling.
    /// </summary>
    protected override void OnSelectionModified()
    {
        // If a single folder is selected, access the folder and don't select it
        if (Selection.Count == 1 && Selection.TryGetFirst(out var selected))
        {
            // The Contains check limits this to folders in the current listing, not folders
            // selected elsewhere.
            if (selected is ImportableFolder folder
                && Bim360ViewController.CurrentImportables.Contains(folder))
            {
                OpenFolder(folder);
                return;
            }
        }

        // Remove any selected folder
        Selection.RemoveWhere(selectable
            => selectable is ImportableFolder folder
                && Bim360ViewController.CurrentImportables.Contains(folder));

        base.OnSelectionModified();
    }

    private void OpenFolder(ImportableFolder folder)
    {
        Bim360ViewController.AccessFolder(folder);
        // Clearing the selection also removes the folder that was just opened.
        ResetSelection();
    }
}
