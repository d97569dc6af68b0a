/*
 * Places the selected importable models into the project at a given transform. It keeps only the
 * model entries from the selection and looks for project objects with the same names. If any
 * exist, a popup offers to place new objects, to replace the existing ones (remove them, then
 * place) or to cancel. Otherwise the models are placed directly. Placement runs inside an
 * undo/redo group context, then releases the pooled model set and clears the selection.
 */
using System.Text;
using VALVIDEX.Utility;
using Lorsania;

public interface IModelImportController
{
    void ImportSelectedModels(VbTransform transform);
}

public class ModelImportController : IModelImportController
{
    public readonly IImportableSelection                    Selection;
    public readonly IProjectObjectManager                   ProjectObjectManager;
    public readonly IProjectObjectDataController            DataController;
    public readonly IUndoRedoEventSourcedController         UndoRedo;
    public readonly IModelImportSettings                    BimImportAdvanced;

    private IUserInputView                  _userInputView;
    
    public ModelImportController(IImportableSelection selection, IProjectObjectManager projectObjectManager,
        IProjectObjectDataController dataController, IUndoRedoEventSourcedController undoRedo, IModelImportSettings bimImportAdvanced)
    {
        Selection                   = selection;
        ProjectObjectManager        = projectObjectManager;
        DataController              = dataController;
        UndoRedo                    = undoRedo;
        BimImportAdvanced           = bimImportAdvanced;
    }

    public void ImportSelectedModels(VbTransform transform)
    {
        // The heading is turned by 180 and wrapped, so 270 becomes 450 and then 90.
        transform.Rotation.Heading += 180;
        transform.Rotation.Heading %= 360;
        
        // Pooled set owned by this call chain. PlaceModels or the popup's Cancel button returns it
        // to the pool.
        var importableModels = ObjectPool.AcquireSet<ImportableModel>();

        foreach (var selectedObject in Selection)
        {
            // Folders and other non-model entries are skipped, and the HashSet drops duplicate
            // entries.
            if (selectedObject is ImportableModel m)
            {
                importableModels.Add(m);
            }
        }

        // Names are checked for every selected object, not only the models collected above.
        if (TryGatherExistingProjectObjects(out var description, out var existingElements))
        {
            AskToReplaceExistingObjects
            (
                description,
                () =>
                {
                    PlaceModels(transform, importableModels);
                },
                () =>
                {
                    ReplaceExistingModels(transform, existingElements, importableModels);
                },
                importableModels
            );
            return;
        }

        PlaceModels(transform, importableModels);
    }

    private void ReplaceExistingModels(VbTransform transform, System.Collections.Generic.List<IProjectObject> existingElements, System.Collections.Generic.HashSet<ImportableModel> importableModels)
    {
        // Removal and placement run under this outer context, and PlaceModels opens its own
        // context inside it.
        using (var _ = UndoRedoGroup.OpenFirstContext())
        {
            foreach (var element in existingElements)
            {
                element.Remove(true);
            }
            
            PlaceModels(transform, importableModels);
        }
    }

    private void PlaceModels(VbTransform transform, System.Collections.Generic.HashSet<ImportableModel> importableModels)
    {
        using (var context = UndoRedoGroup.OpenFirstContext())
        {
            // A persisted preference chooses between placing each model by geolocation and placing
            // it at the camera centre.
            var pivotMode = BimImportAdvanced.OverrideGeolocation.Value ? PivotMode.UseLatLongAltitudeVector3 : PivotMode.UseCameraCenter;

            foreach (var importableModel in importableModels)
            {
                importableModel.CreateProjectObject(transform, pivotMode, DataController, UndoRedo);
            }
            
            // The set goes back to the pool after the loop, so it must not be used after
            // PlaceModels returns.
            ObjectPool.Release(importableModels);
            Selection.Clear();
        }
    }
    
    private bool TryGatherExistingProjectObjects(out string description, out System.Collections.Generic.List<IProjectObject> existingObjects)
    {
        existingObjects = null;
        StringBuilder stringBuilder = null;

        foreach (var selectedObject in Selection)
        {
            // "using var" disposes the pooled name at the end of each iteration.
            using var modelName = ModelName.Acquire(selectedObject.Name);
            if (!ProjectObjectManager.TryFindAllProjectObjects(modelName, out var elements))
            {
                continue;
            }
            
            // The builder and list are created on the first match only, so nothing is pooled when
            // no name clashes.
            if (stringBuilder == null)
            {
                stringBuilder = ObjectPool.AcquireStringBuilder();
                stringBuilder.Append("Model(s) with the same name already exist:");
                existingObjects = new System.Collections.Generic.List<IProjectObject>();
            }
            
            // Adds one line per clashing name, for example "- [2] Bridge" for two existing
            // objects.
            stringBuilder.AppendLine().Append("- [").Append(elements.Count).Append("] ").Append(modelName.ExtensionlessVersionless);
            existingObjects.AddRange(elements);
        }

        description = (stringBuilder != null) ? stringBuilder.ReleaseToString() : null;
        // IsNullOrEmpty also covers a null list, which is the case when no name matched.
        return !existingObjects.IsNullOrEmpty();
    }
 
    protected void AskToReplaceExistingObjects(string description, System.Action onPlace, System.Action onReplace, System.Collections.Generic.HashSet<ImportableModel> importableModels)
    {
        // Only one popup can be open at a time; a request made while one is open returns without
        // doing anything. OnClose clears the field so the next request can open a new popup.
        if (_userInputView != null)
        {
            return;
        }
            
        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Models already exist";
        _userInputView.AddMultiLineTextField(description);
        _userInputView.AddButton("Place New", onPlace);
        _userInputView.AddButton("Replace Existing", onReplace);
        _userInputView.AddCancelButton("Cancel", () =>
        {
            ObjectPool.Release(importableModels);
        });
        _userInputView.OnClose += () => _userInputView = null;
    }
    
}
