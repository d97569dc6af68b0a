/*
 * Lists the project's local models and uploads model files to the project. Files can come from the
 * Import BIM file dialog or be dropped on the window. Items are rebuilt from IProjectModels on
 * every collection change. Toggles split current from archived models, and the sorters cover name,
 * file size, upload date and uploader. Both upload paths resolve IProjectFileUploader from
 * Injector at upload time.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.Events;

public class LocalImportMenuController : SelectableMenuController, IFileDragAndDropHandler
{
    public readonly IProjectModels LocalModelController;
    private readonly IFileDragAndDrop FileDragAndDrop;

    public string DisplayName => "Import BIM";
    public string Question => "Upload these files to the project?";
    public string Action => "Import";

    public LocalImportMenuController(ISelectableMenuData model,
                                     ISelection selection,
                                     ISelectionTypeController selectionTypeController,
                                     IProjectModels localModelController,
                                     IFileDragAndDrop fileDragAndDrop)
                                     : base(model, selection, selectionTypeController)
    {
        LocalModelController = localModelController;
        FileDragAndDrop = fileDragAndDrop;
        // Model files dropped on the window are uploaded as Import BIM's chosen files are, where Import BIM acts.
        if (Features.ProjectFile.CanWrite)
            FileDragAndDrop.RegisterHandler(this, LocalImportFileTypes.SvfFileExtensions);
        LocalModelController.OnCollectionModified += RefreshItems;
        
        InitializeActions();
        InitializeToggles();
        InitializeSorters();
        // Fills the list immediately, since the event only covers later changes.
        RefreshItems();
    }
    
    public override void Dispose()
    {
        base.Dispose();
        LocalModelController.OnCollectionModified -= RefreshItems;
        FileDragAndDrop.RemoveHandler(this);
    }
    
    private void InitializeActions()
    {
        if (Model.Actions.Count > 0)
        {
            return;
        }

        NamedAction import = new NamedAction("Import BIM", Import);
        // Passed by ref, so Enforce can replace the action for the ProjectFile feature before it
        // is stored.
        FeatureEnforcer.Enforce(Features.ProjectFile, ref import);
        
        Model.Actions.SetContents(new[] { import }, false);
    }

    private void InitializeToggles()
    {
        if (Model.Toggles.Count > 0)
        {
            return;
        }

        // Current and Archived are complements on IsArchived, so each model matches exactly one.
        var currentModels = ToggleFilter.Create<ImportableModelLorsania>("Current", item => !item.IsArchived);
        var archived = ToggleFilter.Create<ImportableModelLorsania>("Archived", item => item.IsArchived);
        
        Model.Toggles.SetContents(new[] { currentModels, archived }, false);
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        // The name sorter is the only one not limited to ImportableModelLorsania.
        var aZ = MenuComparer.CreateNameComparer();
        // These sorters apply only to ImportableModelLorsania items.
        var fileSize = MenuComparer.Create<ImportableModelLorsania>("File Size",
            (a, b) => a.Data.FileSize.CompareTo(b.Data.FileSize));
        var uploadDate = MenuComparer.Create<ImportableModelLorsania>("Upload Date",
            (a, b) => a.Data.UploadDate.CompareTo(b.Data.UploadDate));
        var uploadedBy = MenuComparer.Create<ImportableModelLorsania>("Uploaded By", 
            (a, b) => a.Data.UploadedBy.CompareTo(b.Data.UploadedBy));
        
        Model.Sorters.SetContents(new[] { aZ, fileSize, uploadDate, uploadedBy }, false);
    }

    private void RefreshItems()
    {
        // Rebuilds every item from scratch on each collection change.
        ClearItems();

        foreach (var localModel in LocalModelController)
        {
            AddItem(localModel);
        }
        
        Model.Items.SetContents(Items, false);
    }

    private void AddItem(ImportableModelLorsania selectable)
    {
        // Local models get no subtitle and use their own thumbnail.
        var data = new SelectableMenuItemData(selectable.Thumbnail, selectable.Name,
                                              null,
                                              selectable, IsSelected(selectable));
        data.OnClick += OnDataClick;
        data.OnDoubleClick += OnDataDoubleClick;
        Items.Add(data);
    }
    
    private void Import()
    {
        var paths = FileBrowser.ShowOpenFileDialog("Import BIM", "", 
                                                    true, LocalImportFileTypes.SvfFileExtensions);

        // Uploads only when the dialog returned at least one path; null and empty both skip.
        if (!paths.IsNullOrEmpty())
        {
            Injector.Resolve<IProjectFileUploader>().UploadFiles(paths);
        }
    }

    /// <summary>
    /// Registered only when ProjectFile is writable; converts the list to the array the uploader
    /// takes.
    /// </summary>
    public void HandleDroppedFiles(List<string> filePaths) => Injector.Resolve<IProjectFileUploader>().UploadFiles(filePaths.ToArray());
}
