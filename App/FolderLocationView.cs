/*
 * Binds four folder picker fields on a settings view to the persisted folder preferences that
 * LorsaniaFoldersBuilder exposes as static properties. On Awake, each field gets a label, then a
 * picker callback that writes the chosen path back into its preference, then its displayed value
 * copied from that preference. The pairs are screenshots, video exports, programme exports
 * (ProgrammeExportFolder) and the cache folder (CacheFolder).
 */
using UnityEngine;

public class FolderLocationView : MonoBehaviour
{
    [field: SerializeField]
    public Deets.PickerFieldView VideoFolder { get; private set; }

    [field: SerializeField]
    public Deets.PickerFieldView ScreenshotFolder { get; private set; }

    [field: SerializeField]
    public Deets.PickerFieldView ProgrammeFolder { get; private set; }

    [field: SerializeField]
    public Deets.PickerFieldView LorsaniaCacheFolder { get; private set; }

    /// <summary>
    /// Virtual so a subclass can extend setup; an override that skips the base call leaves every
    /// field without its label, callback and initial value.
    /// </summary>
    protected virtual void Awake()
    {
        SetupFields();
    }

    private void SetupFields()
    {
        // Both flags are true and shared by all four pickers, so changing one of these locals
        // changes every field at once.
        var DefaultAllowCreate = true;
        var DefaultAllowExisting = true;

        ScreenshotFolder.Label.Text = "Screenshots";
        ScreenshotFolder.SetFolderPicker(
            value => LorsaniaFoldersBuilder.ScreenshotFolder.SetValue(value),
            checkForReadWritePermissions: DefaultAllowCreate,
            canOpenFolder: DefaultAllowExisting);
        ScreenshotFolder.Value = LorsaniaFoldersBuilder.ScreenshotFolder.Value;
        
        VideoFolder.Label.Text = "Video Exports";
        VideoFolder.SetFolderPicker(
            value => LorsaniaFoldersBuilder.VideoFolder.SetValue(value),
            checkForReadWritePermissions: DefaultAllowCreate,
            canOpenFolder: DefaultAllowExisting);
        VideoFolder.Value = LorsaniaFoldersBuilder.VideoFolder.Value;

        ProgrammeFolder.Label.Text = "Programme Exports";
        ProgrammeFolder.SetFolderPicker(
            value => LorsaniaFoldersBuilder.ProgrammeExportFolder.SetValue(value),
            checkForReadWritePermissions: DefaultAllowCreate,
            canOpenFolder: DefaultAllowExisting);
        ProgrammeFolder.Value = LorsaniaFoldersBuilder.ProgrammeExportFolder.Value;

        LorsaniaCacheFolder.Label.Text = "Lorsania Cache";
        LorsaniaCacheFolder.SetFolderPicker(
            value => LorsaniaFoldersBuilder.CacheFolder.SetValue(value),
            checkForReadWritePermissions: DefaultAllowCreate,
            canOpenFolder: DefaultAllowExisting);
         LorsaniaCacheFolder.Value = LorsaniaFoldersBuilder.CacheFolder.Value;
    }
}
