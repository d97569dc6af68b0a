/*
 * Holds a prefab resource built from its creation event data, taking GUID and display name from
 * it, and raises OnRemoved when asked to remove itself.
 */
using System;
using TELSANIA.Resources;

public class PrefabDefinition : ResourceData
{
    public const string ThumbnailBucketKey = "vb_prefabs";
    /// <summary>
    /// The thumbnail name is the GUID plus ".png", e.g. "abc" gives "abc.png".
    /// </summary>
    public static string GetThumbnailFileName(string guid) => guid + ".png";

    public readonly PrefabDefinitionCreateData PrefabData;

    public event Action<PrefabDefinition> OnRemoved;

    public override string SelectableType => "Resource Prefab";

    public PrefabDefinition() { }

    public PrefabDefinition(PrefabDefinitionCreateData prefabData)
    {
        PrefabData = prefabData;
        Guid = prefabData.GUID;
        Name = prefabData.DisplayName;
        Group = ProgrammeResourceGroup.Prefab.ToStringCached();
    }

    /// <summary>
    /// Removal here only notifies subscribers; taking it out of any list is the caller's job.
    /// </summary>
    public void Remove()
    {
        OnRemoved?.Invoke(this);
    }
}
