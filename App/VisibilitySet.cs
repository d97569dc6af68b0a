/*
 * Describes which entities of one project model are shown, with pivot, transform and a
 * simplification level. Clone copies a set into a new object with its own entity id list. Matches
 * compares the shown content, while Equals also compares simplify. The hash uses only the name,
 * GUID and URN, which Equals compares as well.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VisibilitySet : System.IEquatable<VisibilitySet>, ISelectable
{
    public ModelType type;
    public string projectObjectName;
    public string projectObjectGUID;
    public string projectObjectURN;
    public PivotMode pivotMode;
    public VbVector3 pivotOffset;
    public VbVector3 localPivotPosition;
    public VbTransform transform;
    public List<int> visibleEntityIds;

    /// <summary>
    /// Include makes a null simplify be written to JSON explicitly. A null value reads back as
    /// quality 10 through ToVisibilitySetQuality, and Clone turns it into 1.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Include)]
    public float? simplify = 1f;

    public bool isAll;
    public float performanceMetric;
    [JsonIgnore] public bool IsUnsupported;

    /// <summary>
    /// Shows "All" when isAll is set or there is no id list; otherwise the number of ids, such as
    /// "12".
    /// </summary>
    public string ElementsString => visibleEntityIds == null || isAll
        ? "All"
        : $"{visibleEntityIds.Count}";

    public VisibilitySetQuality Quality => simplify.ToVisibilitySetQuality();

    public string SelectableName => projectObjectName;
    public string SelectableType => "Visibilty Set";

    public VisibilitySet() { }

    public VisibilitySet(
        ModelType type,
        string projectObjectName,
        string projectObjectGUID,
        string projectObjectURN,
        PivotMode pivotMode,
        VbVector3 pivotOffset,
        VbVector3 localPivotPosition,
        VbTransform transform,
        List<int> visibleEntityIds,
        float simplify,
        bool isAll,
        float performanceMetric)
    {
        this.type = type;
        this.projectObjectName = projectObjectName;
        this.projectObjectGUID = projectObjectGUID;
        this.projectObjectURN = projectObjectURN;
        this.pivotMode = pivotMode;
        this.pivotOffset = pivotOffset;
        this.localPivotPosition = localPivotPosition;
        this.transform = transform;
        this.visibleEntityIds = visibleEntityIds;
        this.simplify = simplify;
        this.isAll = isAll;
        this.performanceMetric = performanceMetric;
    }

    /// <summary>
    /// Gives a new copy with all the same data, but in a different memory location
    /// </summary>
    public VisibilitySet Clone() => new VisibilitySet(
        type,
        projectObjectName,
        projectObjectGUID,
        projectObjectURN,
        pivotMode,
        pivotOffset,
        localPivotPosition,
        transform,
        visibleEntityIds == null ? null : new List<int>(visibleEntityIds),
        simplify ?? 1,
        isAll,
        performanceMetric
    );

    /// <summary>
    /// Checks if two VisibilitySets refer to the same object and show the same entityIds
    /// </summary>
    public bool Matches(VisibilitySet other)
    {
        // A reference-equal object matches at once. Otherwise type, isAll, simplify and
        // performanceMetric are not compared.
        return ReferenceEquals(other, this) || (
            projectObjectName == other.projectObjectName &&
            projectObjectGUID == other.projectObjectGUID &&
            projectObjectURN == other.projectObjectURN &&
            pivotMode == other.pivotMode &&
            pivotOffset.Equals(other.pivotOffset) &&
            localPivotPosition.Equals(other.localPivotPosition) &&
            transform.Equals(other.transform) &&
            visibleEntityIds.ContentsAreEqual(other.visibleEntityIds)
        );
    }

    /// <summary>
    /// Checks if two VisibilitySets refer to the same object and show the same entityIds and are at the same quality
    /// </summary>
    public override bool Equals(object other) => other is VisibilitySet set && Equals(set);

    public bool Equals(VisibilitySet other)
    {
        // simplify is a nullable float, so null equals null but null differs from 1.
        return Matches(other) && simplify == other.simplify;
    }

    // ReSharper disable once NonReadonlyMemberInGetHashCode
    public override int GetHashCode()
    {
        // Wrapping arithmetic keeps overflow from throwing. Equal sets share name, GUID and URN
        // and so share a hash. With all three null the result is 17·31³ = 506447.
        unchecked
        {
            int hash = 17;
            hash = hash * 31 + (projectObjectName?.GetHashCode() ?? 0);
            hash = hash * 31 + (projectObjectGUID?.GetHashCode() ?? 0);
            hash = hash * 31 + (projectObjectURN?.GetHashCode() ?? 0);
            return hash;
        }
    }
}
