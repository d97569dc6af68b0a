/*
 * ArViewUpdate nests an abstract Base that extends ArViewCreate with location markers, a ground
 * position and an abstract visibility-set list. It has two concrete versions. V1 keeps the sets in
 * a public field that Newtonsoft.Json serializes. V2 keeps them only in an auto property marked
 * JsonIgnore, so they are left out of JSON. ArView derives from V1 and adds identity, publish
 * status, published models and time data. It also provides deep cloning, content comparison
 * through Matches, and a multi-line diagnostic dump. The remaining small types carry annotation
 * storage keys, a status message and a publish request that collects its validation errors.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;

public class ArViewUpdate
{
    public abstract class Base : ArViewCreate, IBase
    {
        [JsonIgnore]
        public abstract List<VisibilitySet> VisibilitySets { get; set; }

        public List<LocationMarker> locationMarkers;
        public ArGroundPosition groundPosition;

        [JsonIgnore] public List<LocationMarker> LocationMarkers => locationMarkers;
        [JsonIgnore] public ArGroundPosition GroundPosition => groundPosition;

        public Base() { }
        public Base(ArViewCreate source) : base(source) { }
        /// <summary>
        /// Copies references only, so the new object shares the source's visibility-set list,
        /// marker list and ground position; CloneTo is the path that produces independent copies.
        /// </summary>
        public Base(Base source) : base(source)
        {
            // The setter is virtual, so this dispatches to the derived override; in V1 it fills
            // the visibilitySets field.
            VisibilitySets = source.VisibilitySets;
            locationMarkers = source.locationMarkers;
            groundPosition = source.groundPosition;
        }

        /// <summary>
        /// Base only forwards to ArViewCreate; each version overrides this to add deep copies of
        /// its own lists and ground position.
        /// </summary>
        public virtual void CloneTo(Base target)
        {
            base.CloneTo(target);
        }
    }

    public interface IBase
    {
        [JsonIgnore] List<VisibilitySet> VisibilitySets { get; set; }
        [JsonIgnore] List<LocationMarker> LocationMarkers { get; }
        [JsonIgnore] ArGroundPosition GroundPosition { get; }
        void CloneTo(Base target);
    }

    public class V1: Base
    {
        public List<VisibilitySet> visibilitySets;

        [JsonIgnore] public override List<VisibilitySet> VisibilitySets { get => visibilitySets; set => visibilitySets = value; }

        public V1() { }
        public V1(ArViewCreate source) : base(source) { }
        public V1(Base source) : base(source) { }

        public override void CloneTo(Base target)
        {
            base.CloneTo(target);
            // A null list is copied as null. Otherwise each set goes through VisibilitySet.Clone,
            // which also gives it its own entity id list.
            target.VisibilitySets = VisibilitySets?.ConvertAllToList(x => x.Clone());
            target.locationMarkers = locationMarkers?.ConvertAllToList(x => x.Clone());
            // Without a source ground position, the target keeps whatever ground position it
            // already had.
            if (groundPosition != null)
            {
                target.groundPosition = new ArGroundPosition(groundPosition);
            }
        }
    }

    public class V2: Base
    {
        [JsonIgnore] public override List<VisibilitySet> VisibilitySets { get; set; }

        public V2() { }
        public V2(ArViewCreate source) : base(source) { }
        public V2(Base source) : base(source) { }

        public override void CloneTo(Base target)
        {
            base.CloneTo(target);
            // Unlike V1, a null or empty list leaves the target's existing sets untouched instead
            // of overwriting them with null.
            if (!VisibilitySets.IsNullOrEmpty())
            {
                target.VisibilitySets = VisibilitySets.ConvertAllToList(x => x.Clone());
            }
            target.locationMarkers = locationMarkers?.ConvertAllToList(x => x.Clone());
            if (groundPosition != null)
            {
                target.groundPosition = new ArGroundPosition(groundPosition);
            }
        }
    }
}

public class ArView : ArViewUpdate.V1, ISelectable
{
    /// <summary>
    /// A view is loadable only when all three hold: publishing succeeded, at least one published
    /// model exists, and the ground position passes IsValid.
    /// </summary>
    [JsonIgnore]
    public bool CanBeLoaded => status == ArViewStatus.PublishSuccess && !publishedModels_v2.IsNullOrEmpty() &&
                               groundPosition.IsValid();

    public string guid;
    public string projectGuid;
    public ArViewStatus status;
    public bool removed;
    public bool deprecated;
    public bool isLegacy;
    public ArViewMessage statusMessage;
    public List<ArModel> publishedModels_v2;
    public ArViewTimeInfo timeInfo;
    public ArViewTimeData timeData;

    [JsonIgnore] public bool timelineDataEnabled;

    /// <summary>
    /// The two guids are joined with no separator.
    /// </summary>
    [JsonIgnore] public string ProjectAndViewGuid => projectGuid + guid;
    [JsonIgnore] public string SelectableName => name;
    [JsonIgnore] public string SelectableType => "XR View";

    /// <summary>
    /// Each event starts with a no-op handler, so Invoke calls such as the one in Rename need no
    /// null check.
    /// </summary>
    public event Action<ArView> OnClick = a => { };
    public event Action<ArView> OnDelete = a => { };
    public event Action<ArView> OnDeleteConfirm = a => { };
    public event Action<ArView, string> OnRename = (a, b) => { };

    public ArView() { }
    public ArView(string guid, string projectGuid, ArViewCreate source) : base(source)
    {
        this.guid = guid;
        this.projectGuid = projectGuid;
    }

    /// <summary>
    /// CloneTo deep-copies the visibility sets, markers and ground position; among the fields
    /// declared in ArView, this method carries over only status, timeInfo and timeData.
    /// </summary>
    public ArView Clone()
    {
        var clone = new ArView();
        CloneTo(clone);
        clone.status = status;
        clone.timeInfo = timeInfo?.Clone();
        clone.timeData = timeData?.Clone();
        return clone;
    }

    /// <summary>
    /// Compares content rather than identity: the name, the date ranges only, visibility sets and
    /// markers in list order, and the ground positions; guid, status and the published models are
    /// ignored.
    /// </summary>
    public bool Matches(ArView other)
    {
        if (other == null)
        {
            return false;
        }
        return name == other.name &&
            ArViewTimeInfo.AreSameDates(timeInfo, other.timeInfo) &&
            CompareVisibilitySets(VisibilitySets, other.VisibilitySets) &&
            CompareLocationMarkers(LocationMarkers, other.LocationMarkers) &&
            CompareGroundPositions(groundPosition, other.groundPosition);
    }

    /// <summary>
    /// A null list and an empty list count as equal. Order matters, so [A, B] against [B, A] is
    /// false. VisibilitySet.Equals also compares simplify.
    /// </summary>
    bool CompareVisibilitySets(List<VisibilitySet> sets1, List<VisibilitySet> sets2)
    {
        if (sets1.IsNullOrEmpty() && sets2.IsNullOrEmpty())
        {
            return true;
        }

        if (sets1.IsNullOrEmpty() || sets2.IsNullOrEmpty() || sets1.Count != sets2.Count)
        {
            return false;
        }

        for (int i = 0; i < sets1.Count; i++)
        {
            if (!sets1[i].Equals(sets2[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same pattern as the visibility sets: null and empty are equal and order matters;
    /// LocationMarker.Equals compares names and treats two NaN transforms as equal.
    /// </summary>
    bool CompareLocationMarkers(List<LocationMarker> markers1, List<LocationMarker> markers2)
    {
        if (markers1.IsNullOrEmpty() && markers2.IsNullOrEmpty())
        {
            return true;
        }

        if (markers1.IsNullOrEmpty() || markers2.IsNullOrEmpty() || markers1.Count != markers2.Count)
        {
            return false;
        }

        for (int i = 0; i < markers1.Count; i++)
        {
            if (!markers1[i].Equals(markers2[i]))
            {
                return false;
            }
        }

        return true;
    }

    bool CompareGroundPositions(ArGroundPosition position1, ArGroundPosition position2)
    {
        if (position1 == null && position2 == null)
        {
            return true;
        }

        if (position1 == null || position2 == null)
        {
            return false;
        }

        // Two positions that are both NaN count as equal; a NaN on only one side falls through to
        // ==.
        if (position1.position.IsNaN && position2.position.IsNaN)
        {
            return true;
        }

        return position1.position == position2.position;
    }

    /// <summary>
    /// Only raises OnRename; name itself is not changed here, so a subscriber has to apply it.
    /// </summary>
    public void Rename(string name)
    {
        OnRename.Invoke(this, name);
    }

    public string DeepToString()
    {
        // The builder comes from a pool, and ReleaseToString both returns it and yields the text,
        // so the builder must not be used after that call.
        var text = ObjectPool.AcquireStringBuilder();
        text.Append("ArView: ").Append(name).Append(" - ").Append(guid);
        text.AppendLine().Append("  Status: ").Append(status);
        text.AppendLine().Append("  Removed: ").Append(removed);
        text.AppendLine().Append("  Deprecated: ").Append(deprecated);
        text.AppendLine().Append("  IsLegacy: ").Append(isLegacy);
        text.AppendLine().Append("  StatusMessage: ").Append(statusMessage);
        text.AppendLine().Append("  GroundPosition: ").Append(groundPosition == null ? "null" : groundPosition.position.ToString());
        text.AppendLine().Append("  LocationMarkers: ").Append(locationMarkers == null ? "null" : locationMarkers.Count.ToString());
        if (locationMarkers != null)
        {
            foreach (var marker in locationMarkers)
            {
                text.AppendLine().Append("    ").Append(marker);
            }
        }

        text.AppendLine().Append("  VisibilitySets: ")
            .Append(VisibilitySets == null ? "null" : VisibilitySets.Count.ToString());
        if (VisibilitySets != null)
        {
            foreach (var v in VisibilitySets)
            {
                // Only each set's project object name is listed, not its full contents.
                text.AppendLine().Append("  - ").Append(v.projectObjectName);
            }
        }

        timeInfo?.AppendDetails(text);
        timeData?.AppendDetails(text);

        return ObjectPool.ReleaseToString(text);
    }
}

/// <summary>
/// Contains the information needed to load Annotation information
/// in the AR Viewer from AWS
/// </summary>
public class ArViewEvents
{
    /// <summary>
    /// The bucket that the annotations are stored in
    /// </summary>
    public string bucketKey;
    /// <summary>
    /// The name of the file (within the bucket) that the annotations are stored in
    /// </summary>
    public string objectName;

    // ReSharper disable once UnusedMember.Local
    private ArViewEvents()
    {
    }

    public ArViewEvents(string bucketKey, string objectName)
    {
        this.bucketKey = bucketKey;
        this.objectName = objectName;
    }
}

public static class ArViewEventsExtensions
{
    /// <summary>
    /// Whether the data in the <see cref="ArViewEvents"/> is complete enough
    /// for us to attempt to load annotations
    /// </summary>
    public static bool IsValid(this ArViewEvents events)
    {
        // Being an extension method, this can be called on a null reference and then returns
        // false.
        return events != null
               && !string.IsNullOrEmpty(events.objectName)
               && !string.IsNullOrEmpty(events.bucketKey);
    }
}

public class ArViewMessage
{
    public NotificationStatus status;
    public string message;

    public ArViewMessage() { }

    public ArViewMessage(NotificationStatus status, string message)
    {
        this.status = status;
        this.message = message;
    }
}

public class ArViewPublishRequest
{
    public bool forceConversion;
    public bool deleteSourceView;
    public string projectGuid;
    public string glbBucketPrefix;
    public ArView arView;

    public bool IsValid(out List<string> errorList)
    {
        // All problems are collected instead of stopping at the first, and errorList is never null
        // on return. For example, a null arView together with an empty projectGuid yields two
        // messages and false.
        errorList = new List<string>(6);
        if (projectGuid.IsNullOrEmpty())
        {
            errorList.Add("projectGuid cannot be empty");
        }

        if (glbBucketPrefix.IsNullOrEmpty())
        {
            errorList.Add("glbBucketPrefix cannot be empty");
        }

        if (arView == null)
        {
            errorList.Add("arView cannot be null");
        }
        else
        {
            // guid and name are checked only when arView exists, which avoids dereferencing null.
            if (arView.guid.IsNullOrEmpty())
            {
                errorList.Add("arView.guid cannot be empty");
            }
            if (arView.name.IsNullOrEmpty())
            {
                errorList.Add("arView.name cannot be empty");
            }
        }

        return errorList.IsNullOrEmpty();
    }
}
