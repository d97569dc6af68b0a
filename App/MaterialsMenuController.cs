/// <summary>
/// Lists material data as a single-selection menu, with items rebuilt whenever IMaterialDatas
/// changes. Toggles show all, applied, default or library materials, and items sort by name. Items
/// respond to clicks but not double clicks, and each carries its material's search tags.
/// </summary>
public class MaterialsMenuController : SelectableMenuController
{
    public readonly IMaterialDatas MaterialDatas;
    public readonly IMaterialLibrary MaterialLibrary;

    /// <summary>
    /// Only one material can be selected at a time.
    /// </summary>
    public override bool SupportsMultiSelection => false;

    public MaterialsMenuController(ISelectableMenuData model, ISelection selection,
        ISelectionTypeController selectionTypeController,
        IMaterialDatas materialDatas, IMaterialLibrary materialLibrary)
        : base(model, selection, selectionTypeController)
    {
        MaterialDatas = materialDatas;
        MaterialLibrary = materialLibrary;
        // Each collection change rebuilds every item.
        MaterialDatas.OnCollectionModified += RefreshItems;
        InitializeToggles();
        InitializeSorters();
        RefreshItems();
    }

    public override void Dispose()
    {
        base.Dispose();
        MaterialDatas.OnCollectionModified -= RefreshItems;
    }

    private void InitializeToggles()
    {
        if (Model.Toggles.Count > 0)
        {
            return;
        }

        var all = ToggleFilter.CreateAllFilter();
        var assigned = ToggleFilter.Create<MaterialData>("Applied", data => data.IsAssigned);
        var defaults = ToggleFilter.Create<MaterialData>("Default", data => data.IsDefault);
        // Library is the complement of Default, so every material falls into exactly one of the
        // two.
        var library = ToggleFilter.Create<MaterialData>("Library", data => !data.IsDefault);

        Model.Toggles.SetContents(new[] { all, assigned, defaults, library }, false);
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        var aZ = MenuComparer.CreateNameComparer();

        Model.Sorters.SetContents(new[] { aZ }, false);
    }

    private void RefreshItems()
    {
        ClearItems();

        foreach (var material in MaterialDatas.Values)
        {
            AddItem(material);
        }

        Model.Items.SetContents(Items, false);
    }

    private void AddItem(MaterialData material)
    {
        // Passes SearchTags along with the name, and IsSelected keeps selection state across
        // rebuilds.
        var data = new SelectableMenuItemData(material.Thumbnail, material.Name, null, material, IsSelected(material), material.SearchTags);
        data.OnClick += OnDataClick;
        Items.Add(data);
    }
}
