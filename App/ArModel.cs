/*
 * Describes a stored AR model: its type, project-object identity, pivot settings and transform,
 * plus bucket keys, object names and byte sizes for the model, mapping and properties files. It
 * can be built from a VisibilitySet, cloned, or turned into a ProjectObjectData carrying the
 * download fields. The parameterless constructor leaves every field at its default, and the summed
 * size is kept out of JSON.
 */
using Newtonsoft.Json;

public class ArModel {
    public ModelType type;
    public string projectObjectGUID;
    public string modelName;
    public PivotMode pivotMode;
    public VbVector3 pivotOffset;
    public VbVector3 localPivotPosition;
    public VbTransform transform;

    public string modelBucketKey;
    public string modelObjectName;

    public string mappingObjectName;

    public string propertiesBucketKey;
    public string propertiesObjectName;

    public long modelSizeInBytes;
    public long mappingSizeInBytes;
    public long propertiesSizeInBytes;

    /// <summary>
    /// Derived on each read, so it never goes out of step with the three stored sizes; for example
    /// 1000, 200 and 50 give 1250.
    /// </summary>
    [JsonIgnore]
    public long TotalSizeInBytes => modelSizeInBytes + mappingSizeInBytes + propertiesSizeInBytes;

    public ArModel() { }

    /// <summary>
    /// Takes the type, GUID, pivot settings and transform from the visibility set, and uses its
    /// project-object name as the model name. The storage keys, names and sizes come from the
    /// arguments. The set must not be null, because its members are read before the body runs.
    /// </summary>
    public ArModel(VisibilitySet visibilitySet, string modelBucketKey, string modelObjectName, string mappingObjectName, string propertiesBucketKey,
        string propertiesObjectName, long modelSizeInBytes, long mappingSizeInBytes, long propertiesSizeInBytes) : this(
        visibilitySet.type,
        visibilitySet.projectObjectGUID,
        visibilitySet.projectObjectName,
        visibilitySet.pivotMode,
        visibilitySet.pivotOffset,
        visibilitySet.localPivotPosition,
        visibilitySet.transform,
        modelBucketKey,
        modelObjectName,
        mappingObjectName,
        propertiesBucketKey,
        propertiesObjectName,
        modelSizeInBytes,
        mappingSizeInBytes,
        propertiesSizeInBytes
    ) { }

    public ArModel(ModelType type, string projectObjectGUID, string modelName, PivotMode pivotMode, VbVector3 pivotOffset, VbVector3 localPivotPosition, VbTransform transform,
        string modelBucketKey, string modelObjectName, string mappingObjectName, string propertiesBucketKey,
        string propertiesObjectName, long modelSizeInBytes, long mappingSizeInBytes, long propertiesSizeInBytes) {
        this.type = type;
        this.projectObjectGUID = projectObjectGUID;
        this.modelName = modelName;
        this.pivotMode = pivotMode;
        this.pivotOffset = pivotOffset;
        this.localPivotPosition = localPivotPosition;
        this.transform = transform;
        this.modelBucketKey = modelBucketKey;
        this.modelObjectName = modelObjectName;
        this.mappingObjectName = mappingObjectName;
        this.propertiesBucketKey = propertiesBucketKey;
        this.propertiesObjectName = propertiesObjectName;
        this.modelSizeInBytes = modelSizeInBytes;
        this.mappingSizeInBytes = mappingSizeInBytes;
        this.propertiesSizeInBytes = propertiesSizeInBytes;
    }

    /// <summary>
    /// Every field is passed through the full constructor. A field added to the class must also be
    /// added here, or the clone will silently leave it at its default.
    /// </summary>
    public ArModel Clone() => new(
        type,
        projectObjectGUID,
        modelName,
        pivotMode,
        pivotOffset,
        localPivotPosition,
        transform,
        modelBucketKey,
        modelObjectName,
        mappingObjectName,
        propertiesBucketKey,
        propertiesObjectName,
        modelSizeInBytes,
        mappingSizeInBytes,
        propertiesSizeInBytes
    );

    /// <summary>
    /// The concrete ProjectObjectData comes from the model type. The identity, pivot, transform and
    /// storage names are then copied onto it, and HasDownloadInfo is set to true. The three byte
    /// sizes are not transferred.
    /// </summary>
    public ProjectObjectData CreateProjectObjectData() {
        var result = type.CreateProjectObjectData();
        result.GUID = projectObjectGUID;
        // Only the Full member of ModelFileName is assigned, so the created object must already
        // hold a ModelFileName instance.
        result.ModelFileName.Full = modelName;
        result.PivotMode = pivotMode;
        result.PivotOffset = pivotOffset;
        result.LocalPivotPosition = localPivotPosition;
        result.Transform = transform;
        result.HasDownloadInfo = true;
        result.ModelBucketKey = modelBucketKey;
        result.ModelObjectName = modelObjectName;
        result.MappingObjectName = mappingObjectName;
        result.PropertiesBucketKey = propertiesBucketKey;
        result.PropertiesObjectName = propertiesObjectName;
        return result;
    }
}
