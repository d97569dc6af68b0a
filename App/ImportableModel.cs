/*
 * Base for importable models. It holds a size in bytes, a thumbnail that can be set once and an
 * observable list of detail rows. CreateProjectObject asks the subclass for data through
 * CreateProjectObjectData. The base version returns null, so it logs and fails. With data,
 * creation is handed to the data controller and the result is registered with undo/redo.
 */
using System.IO;
using VALVIDEX.Model.Forge.DataManagement;
using VALVIDEX.Utility;
using Lorsania;

public class ImportableModel : Importable
{
    public long ModelSize;

    public IThumbnail Thumbnail { get; private set; }

    public override string SelectableType => "BIM";
    public EventfulList<DisplayableInfo> DisplayableInfo { get; } = new EventfulList<DisplayableInfo>();

    public ImportableModel(string name) : base(name)
    {
    }

    public void SetThumbnail(IThumbnail thumbnail)
    {
        // Once a non-null thumbnail is set, later calls are ignored. A null argument leaves the
        // slot open.
        if (Thumbnail == null)
        {
            Thumbnail = thumbnail;
        }
    }

    public virtual ProjectObjectData CreateProjectObjectData()
    {
        return null;
    }

    public virtual bool CreateProjectObject(VbTransform transform, PivotMode pivotMode, IProjectObjectDataController dataController, IUndoRedoEventSourcedController undoRedo)
    {
        var projectObjectData = CreateProjectObjectData();
        if (projectObjectData == null)
        {
            Log.Message("Failed to generate project object data for model: " + Name);
            return false;
        }

        CreateProjectObject(new ProjectObjectCreateData(transform, VbVector3.One, pivotMode, projectObjectData), dataController, undoRedo);
        return true;
    }

    protected static void CreateProjectObject<T>(T createData, IProjectObjectDataController dataController, IUndoRedoEventSourcedController undoRedo) where T : ProjectObjectCreateData
    {
        // The group is captured before Create, so the callback registers the result in the group
        // that was current when creation was requested, even if it runs later.
        var currentGroup = IUndoRedoGroup.Current;
        dataController.Create<T>(createData, null, result =>
        {
            var removeData = new ProjectObjectRemoveData(true);
            undoRedo.RegisterEvent(result, removeData, currentGroup);
        });
    }
}
