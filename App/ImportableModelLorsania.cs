/*
 * Model entry built from an upload record, taking its name and byte size from that record. An
 * AsyncThumbnail is created in the constructor and set as the thumbnail. The class overrides
 * CreateProjectObject so that the file-specific data and create-data types are handed to the data
 * controller in place of the base ones.
 */
using VALVIDEX.Utility;
using Lorsania;

/// <summary>
/// An importable associated with Lorsania data.
/// </summary>
public class ImportableModelLorsania : ImportableModel
{
    public readonly ProjectFileUploadData Data;
    public bool IsArchived { get; set; }
    public AsyncThumbnail AsyncThumbnail { get; private set; }
    
    public ImportableModelLorsania(ProjectFileUploadData data) : base(data.FileName)
    {
        Data = data;
        ModelSize = Data.FileSize;

        AsyncThumbnail = new AsyncThumbnail();
        // Thumbnail is still null at this point, so this call always stores the AsyncThumbnail,
        // and any later SetThumbnail call is ignored.
        SetThumbnail(AsyncThumbnail);
    }

    public override ProjectObjectData CreateProjectObjectData()
    {
        return CreateProjectFileObjectData();
    }

    public ProjectFileObjectData CreateProjectFileObjectData()
    {
        // The upload's Guid links the object to its upload record, while the bucket and object
        // keys locate the stored file.
        var projectObjectData = new ProjectFileObjectData(Data.FileName)
        {
            ProjectFileUploadDataGuid = Data.Guid
        };

        projectObjectData.ModelBucketKey = Data.BucketKey;
        projectObjectData.ModelObjectName = Data.ObjectKey;
        projectObjectData.DataSourceName = "Lorsania.Project";
        
        return projectObjectData;
    }

    public override bool CreateProjectObject(VbTransform transform, PivotMode pivotMode, IProjectObjectDataController dataController, IUndoRedoEventSourcedController undoRedo)
    {
        var projectObjectData = CreateProjectFileObjectData();
        if (projectObjectData == null)
        {
            Log.Message("Failed to generate project object data for model: " + Name);
            return false;
        }

        // ProjectFileObjectCreateData makes the generic helper call Create with the file-specific
        // type.
        CreateProjectObject(new ProjectFileObjectCreateData(transform, VbVector3.One, pivotMode, projectObjectData), dataController, undoRedo);
        return true;
    }
}
