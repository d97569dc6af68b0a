/*
 * Exports the current programme's data to a per-project folder and imports edited files back, with
 * popups guiding each step. Both paths first require the project objects to be loaded and the
 * export folder to be readable and writable, then build a fresh ProgrammeExporter over the current
 * programme. Import shows a summary dialog with one toggle per export context. Toggling rebuilds
 * the dialog from the same exporter, while the Refresh button or a file-watcher event re-reads the
 * files with a new exporter. Only one dialog is tracked at a time, and each new one hides the
 * previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALVIDEX.Controller;
using UnityEngine;

public interface IProgrammeExportController
{
    void ExportProgramme();

    void ImportProgramme();
}

public static class ExporterExtensions
{
    /// <summary>
    /// Adds each context's section to the dialog in Contexts order.
    /// </summary>
    public static void ShowImportSummary(this ProgrammeExport.ProgrammeExporter exporter, IUserInputView dialog, Action onSettingsChange)
    {
        for (var i = 0; i < exporter.Contexts.Count; i++)
            ShowImportSummary(exporter.Contexts[i], exporter, dialog, onSettingsChange);
    }

    public static void ShowImportSummary(this ProgrammeExport.IExportContext context, ProgrammeExport.ProgrammeExporter exporter, IUserInputView dialog, Action onSettingsChange)
    {
        var isImport = exporter.Imports.Contains(context);
        // The toggle changes the context's membership in exporter.Imports and then calls
        // onSettingsChange; in the controller, that callback rebuilds the whole dialog so the
        // sections below appear or disappear.
        dialog.AddToggleField(context.Name).Set(isImport, isOn =>
        {
            if (isOn)
                exporter.Imports.Add(context);
            else
                exporter.Imports.Remove(context);

            onSettingsChange();
        });

        // Contexts not selected for import show only their toggle.
        if (!isImport)
            return;

        if (!context.Errors.IsNullOrEmpty())
            dialog.AddMultiLineTextField("Errors").Set(context.Errors.ToArray());

        if (!context.Warnings.IsNullOrEmpty())
            dialog.AddMultiLineTextField("Warnings").Set(context.Warnings.ToArray());

        // Creations, updates and deletions are listed only for a context with no errors; errors
        // and warnings are listed before them.
        if (context.Errors.IsNullOrEmpty())
        {
            if (!context.Creations.IsNullOrEmpty())
                dialog.AddMultiLineTextField("Creations").Set(context.Creations.ToArray());

            if (!context.Updates.IsNullOrEmpty())
                dialog.AddMultiLineTextField("Updates").Set(context.Updates.ToArray());

            if (!context.Deletions.IsNullOrEmpty())
                dialog.AddMultiLineTextField("Deletions").Set(context.Deletions.ToArray());
        }
    }
}

public class ProgrammeExportController : IProgrammeExportController
{
    public readonly IProgrammeLinksEditReadyController EditReadyController;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IPreferences Preferences;
    public readonly IProjectController ProjectController;
    public readonly ProgrammeExport.IExportReferences ExportReferences;
    public readonly IFolderLocationPopup FolderLocationPopup;

    /// <summary>
    /// Only last-write changes raise Changed; the path and handler are set when an import summary
    /// opens.
    /// </summary>
    private readonly FileSystemWatcher FileWatcher = new()
    {
        NotifyFilter = NotifyFilters.LastWrite
    };

    /// <summary>
    /// The dialog currently shown by this controller; each flow hides it before showing its
    /// replacement.
    /// </summary>
    private IUserInputView _userInputView;

    public ProgrammeExportController(IProgrammeLinksEditReadyController editReadyController, IProgrammeDataController programmeDataController, IPreferences preferences, IProjectController projectController, ProgrammeExport.IExportReferences exportReferences, IFolderLocationPopup locationFolderPopup)
    {
        EditReadyController = editReadyController;
        ProgrammeDataController = programmeDataController;
        Preferences = preferences;
        ProjectController = projectController;
        ExportReferences = exportReferences;
        FolderLocationPopup = locationFolderPopup;
    }

    public bool CanExport(out string directory)
    {
        // directory is assigned the configured folder even when the method returns false.
        directory = LorsaniaFoldersBuilder.ProgrammeExportFolder.Value;
        if (ProgrammeDataController.CurrentProgramme is null)
            return false;

        if (!FolderValidator.CanReadAndWriteTo(directory))
        {
            // An unusable folder opens the folder-location popup and an error popup together, and
            // export is refused.
            FolderLocationPopup.Show();

            var error = IPopupFactory<IUserInputView>.Create();
            error.Title = "Cannot Export Programme";
            error.AddMultiLineTextField("The Programme Export folder does not exist or cannot be read or written to. \nPlease check the Programme Export folder in Folder Locations.");
            error.AddCancelButton("Okay");

            return false;
        }

        // The result is a per-project subfolder: the configured folder combined with the project
        // name after ValidateFile, then passed through ValidateDirectory.
        var name = ProjectController.ProjectData.name.ValidateFile();
        directory = Path.Combine(directory, name);
        directory = directory.ValidateDirectory();
        return true;
    }

    public void ExportProgramme()
    {
        // IsEditReady is evaluated first and shows its own popup when it returns false, so
        // CanExport is skipped while the project is still loading.
        if (EditReadyController.IsEditReady() &&
            CanExport(out var directory))
        {
            ExportProgramme(directory);
        }
    }

    public void ImportProgramme()
    {
        if (EditReadyController.IsEditReady() &&
            CanExport(out var directory))
        {
            ImportProgramme(directory);
        }
    }

    private void ExportProgramme(string directory)
    {
        _userInputView?.Hide();

        var exporter = new ProgrammeExport.ProgrammeExporter(ProgrammeDataController.CurrentProgramme, ProgrammeDataController, ExportReferences);

        try
        {
            // Any exception from the exporter is logged and turned into a failure dialog whose
            // Retry repeats the export with the same directory.
            exporter.Export(directory);
        }
        catch (Exception e)
        {
            Debug.LogException(e);

            _userInputView = IPopupFactory<IUserInputView>.Create();
            _userInputView.Title = "Export Failed";
            _userInputView.AddLabel("Ensure the files aren't opened by another application during export.");
            _userInputView.AddButton("Retry", () => ExportProgramme(directory), canAccept: true);
            _userInputView.AddButton("Open Folder", () => Application.OpenURL($"file:///{directory}"), true, true, true);
            _userInputView.AddCancelButton("Cancel");

            return;
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Export Succeeded";
        _userInputView.AddLabel("The files were exported successfully.");
        // Import from the success dialog reads back from the folder just written.
        _userInputView.AddButton("Import", () => ImportProgramme(directory), canAccept: true);
        _userInputView.AddButton("Open Folder", () => Application.OpenURL($"file:///{directory}"), true, true, true);
        _userInputView.AddCancelButton("Close");
    }

    private void ImportProgramme(string directory)
    {
        // A new exporter is built on every call, so Refresh and watcher reloads re-read the
        // directory from scratch.
        var exporter = new ProgrammeExport.ProgrammeExporter(ProgrammeDataController.CurrentProgramme, ProgrammeDataController, ExportReferences);

        // A false result from Import means no importable files were found, and the dialog names
        // the directory.
        if (!exporter.Import(directory))
        {
            _userInputView?.Hide();

            _userInputView = IPopupFactory<IUserInputView>.Create();
            _userInputView.Title = "No Import Files Found";
            _userInputView.AddMultiLineTextField("No importable files were found in the directory:").Set(directory);
            _userInputView.AddCancelButton("Close");
            return;
        }

        ShowImportSummary(directory, exporter);
    }

    private void ShowImportSummary(string directory, ProgrammeExport.ProgrammeExporter exporter)
    {
        _userInputView?.Hide();

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Programme Import";

        // The watcher stays on until the dialog's OnClose fires.
        EnableFileWatcher(directory);
        _userInputView.OnClose += DisableFileWatcher;

        _userInputView.AddButtonField("Refresh").Set("Refresh Files", () => ImportProgramme(directory));

        // Toggling a context re-enters this method with the same exporter, which hides this dialog
        // and rebuilds it with the new selection.
        exporter.ShowImportSummary(_userInputView, () => ShowImportSummary(directory, exporter));

        // Import is enabled only when no context has errors and there is something to change.
        _userInputView.AddButton("Import", exporter.Apply, canAccept: true).IsInteractable =
            !exporter.HasErrors && exporter.HasChanges;

        _userInputView.AddButton("Open Folder", () => Application.OpenURL($"file:///{directory}"), true, true, true);
        _userInputView.AddCancelButton("Cancel");
    }

    private void EnableFileWatcher(string directory)
    {
        FileWatcher.Path = directory;
        FileWatcher.EnableRaisingEvents = true;
        FileWatcher.Changed += OnFileWatcherChanged;
    }

    private void DisableFileWatcher()
    {
        FileWatcher.EnableRaisingEvents = false;
        FileWatcher.Changed -= OnFileWatcherChanged;
    }

    private void OnFileWatcherChanged(object sender, FileSystemEventArgs e)
    {
        // FileSystemWatcher raises Changed on a thread-pool thread and can fire more than once per
        // save, so the reload is handed to DelayCall.AddUnique; it reuses the watcher's current
        // Path.
        DelayCall.AddUnique(() =>
        {
            _userInputView?.Hide();
            ImportProgramme(FileWatcher.Path);
        });
    }
}
