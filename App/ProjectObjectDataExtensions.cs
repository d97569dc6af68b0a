using System.IO;

/// <summary>
/// What kind of model a project object's data describes, read from its file name and data.
/// </summary>
public static class ProjectObjectDataExtensions
{
    /// <summary>
    /// The model file's extension in lower case, e.g. ".trb" for "V02_Tower.TRB".
    /// </summary>
    public static string GetExtension(this ProjectObjectData data) =>
        Path.GetExtension(data.ModelFileName.Full ?? "").ToLowerInvariant();

    public static bool IsTrimBim(this ProjectObjectData data) => data.GetExtension() == ".trb";

    public static bool IsIfc(this ProjectObjectData data) => data.GetExtension() == ".ifc";

    public static bool IsPrefab(this ProjectObjectData data) => data is ProjectObjectDataPrefab;

    /// <summary>
    /// TrimBim models draw all their instances from combined meshes, so instances are switched
    /// through sub-object render flags rather than per renderer.
    /// </summary>
    public static bool IsCombinedModel(this ProjectObjectData data) => data.IsTrimBim();

    public static bool HasMapping(this ProjectObjectData data) => data.ModelMapping != null;

    /// <summary>
    /// A design (BIM) model is a project model that is neither a resource nor an asset.
    /// </summary>
    public static bool IsDesignModel(this ProjectObjectData data) => !data.IsNonProjectObject;
}
