/*
 * Bundles what is known about one resource (its storage keys, library data, programme entry and
 * task assignment) into a value used as a collection-view item. Display properties prefer the
 * programme entry and fall back to the library data, giving an empty string when neither has text.
 * TryCreate resolves a GUID through the resource cache first and switches to a prefab definition
 * when the cache has no usable data for it.
 */
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public struct LinkedResource : System.IEquatable<LinkedResource>, ICollectionViewItemData
    {
        public string BucketKey;
        public string ObjectKey;
        public ResourceData ResourceData;
        public ProgrammeResource ProgrammeResource;
        public ResourceTaskAssignment Assignment;

        public readonly string SelectableName => Name;
        /// <summary>
        /// Both keys must be non-empty; one key alone does not count as an address.
        /// </summary>
        public readonly bool HasBucketAddress => !string.IsNullOrEmpty(BucketKey) && !string.IsNullOrEmpty(ObjectKey);
        public readonly bool HasLibraryAddress => ResourceData != null && !string.IsNullOrEmpty(ResourceData.Path) && !string.IsNullOrEmpty(ResourceData.ModelFileName);
        /// <summary>
        /// Picks the most specific object present: the assignment, else the programme resource,
        /// else the library data, which may itself be null.
        /// </summary>
        public readonly ISelectable Selectable => Assignment != null ? Assignment : ProgrammeResource != null ? ProgrammeResource : ResourceData;

        /// <summary>
        /// Returns a when it has text, otherwise b, otherwise an empty string, so callers never get
        /// null; for example (null, "Crane") gives "Crane".
        /// </summary>
        public static string GetFirstNonEmpty(string a, string b) => string.IsNullOrEmpty(a) ? (string.IsNullOrEmpty(b) ? "" : b) : a;
        public readonly string Name => GetFirstNonEmpty(ProgrammeResource?.Name, ResourceData?.Name);
        public readonly string Group => GetFirstNonEmpty(ProgrammeResource?.Group, ResourceData?.Group);
        public readonly string Discipline => GetFirstNonEmpty(ProgrammeResource?.Discipline, ResourceData?.Discipline);
        public readonly string Type => GetFirstNonEmpty(ProgrammeResource?.Type, ResourceData?.Type);
        public IThumbnail Thumbnail { get; set; }

        public LinkedResource(string bucketKey, string objectKey, ResourceData resourceData, IThumbnail thumbnail, ProgrammeResource programmeResource, ResourceTaskAssignment assignment)
        {
            BucketKey = bucketKey;
            ObjectKey = objectKey;
            ResourceData = resourceData;
            Thumbnail = thumbnail;
            ProgrammeResource = programmeResource;
            Assignment = assignment;
        }

        /// <summary>
        /// A null cache entry leaves both keys, the library data and the thumbnail null, so only
        /// the programme and assignment parts are carried.
        /// </summary>
        public LinkedResource(ResourceCache.Resource resource, ProgrammeResource programmeResource, ResourceTaskAssignment assignment)
        {
            if (resource != null)
            {
                BucketKey = resource.BucketKey;
                ObjectKey = resource.ObjectKey;
                ResourceData = resource.Data;
                Thumbnail = resource.Thumbnail;
            }
            else
            {
                BucketKey = null;
                ObjectKey = null;
                ResourceData = null;
                Thumbnail = null;
            }
            ProgrammeResource = programmeResource;
            Assignment = assignment;
        }

        /// <summary>
        /// A prefab definition is stored as the library data, with no bucket address and no
        /// thumbnail.
        /// </summary>
        public LinkedResource(PrefabDefinition prefabDefinition, ProgrammeResource programmeResource, ResourceTaskAssignment assignment)
        {
            BucketKey = null;
            ObjectKey = null;
            ResourceData = prefabDefinition;
            Thumbnail = null;
            ProgrammeResource = programmeResource;
            Assignment = assignment;
        }

        public static bool TryCreate(IResourceCache resourceCache, IPrefabDefinitions prefabDefinitions, string resourceGUID, ProgrammeResource resource, ResourceTaskAssignment assignment, out LinkedResource linked)
        {
            // An empty GUID is the only case that reports failure.
            if (string.IsNullOrEmpty(resourceGUID))
            {
                linked = default;
                return false;
            }

            resourceCache.AssertIsUpToDate();
            var found = resourceCache.TryGetResource(resourceGUID);
            // A missing entry, an entry without data, or one whose data is itself a prefab
            // definition is looked up among the prefab definitions instead.
            if (found == null || found.Data == null || found.Data is PrefabDefinition)
            {
                if (prefabDefinitions.TryGetDefinition(resourceGUID, out var prefab))
                {
                    linked = new(prefab, resource, assignment);
                    return true;
                }
            }

            // Reached when the cache entry is usable or no prefab matched; found may be null here,
            // which still yields a link built from the programme resource and assignment alone.
            linked = new(found, resource, assignment);
            return true;
        }

        public readonly string GetAllocationText(ProgrammeTask task)
        {
            // Each step falls through on null, so the programme's own text wins, then the library
            // capacity, then an empty string.
            return ProgrammeResource?.GetAllocationText(task) ?? ResourceData?.Capacity?.ToDisplayString() ?? "";
        }

        public readonly string GetRateText()
        {
            return ProgrammeResource?.GetRateText() ?? ResourceData?.Cost?.ToDisplayString() ?? "";
        }

        /// <summary>
        /// Compares all six fields with ==, including the thumbnail, so two links to the same data
        /// with different thumbnails are not equal.
        /// </summary>
        public readonly bool Equals(LinkedResource other)
        {
            return BucketKey == other.BucketKey
                && ObjectKey == other.ObjectKey
                && ResourceData == other.ResourceData
                && Thumbnail == other.Thumbnail
                && ProgrammeResource == other.ProgrammeResource
                && Assignment == other.Assignment;
        }

        public override readonly bool Equals(object other) => other is LinkedResource lr && Equals(lr);
        public override readonly int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Shows the programme resource if set, else the library name, else empty parentheses.
        /// </summary>
        public override readonly string ToString() => $"LinkedResource({(ProgrammeResource is { } pr ? pr.ToString() : ResourceData is { } rd ? rd.Name : "")})";
    }
}
