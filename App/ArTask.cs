/*
 * Describes a scheduled task by unique id and date period, with optional lists of BIM links and
 * resource assignments. Both lists may be null, and the Has properties treat null the same as
 * empty. Clone gives the lists new containers, and ToString builds a debug text from the dates and
 * both list summaries.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

public class ArTask {
    public int UniqueId { get; set; }
    public DateTimePeriod Dates { get; set; }
    public List<ArTaskBimLinks> BimLinks { get; set; }
    public List<ArResourceAssignment> Resources { get; set; }

    [JsonIgnore]
    public bool HasBimLinks => !BimLinks.IsNullOrEmpty();

    [JsonIgnore]
    public bool HasResources => !Resources.IsNullOrEmpty();

    public ArTask(int uniqueID, DateTimePeriod dates, List<ArTaskBimLinks> bimLinks, List<ArResourceAssignment> resources) {
        UniqueId = uniqueID;
        Dates = dates;
        BimLinks = bimLinks;
        Resources = resources;
    }

    /// <summary>
    /// A null list stays null in the clone instead of becoming an empty list.
    /// </summary>
    public ArTask Clone() => new(
        UniqueId,
        Dates,
        BimLinks?.ToListNew(),
        Resources?.ToListNew()
    );

    public override string ToString() {
        return nameof(ArTask) + "(" + Dates + ", " + BimLinksToString() + ", " + ResourcesToString() + ")";
    }

    /// <summary>
    /// Prints "null" for a missing list so it stays distinct from an empty one. For example, two
    /// links give "BimLinks 2 { a, b, }", with a separator after the last item.
    /// </summary>
    public string BimLinksToString() {
        if (BimLinks == null) return "null";

        StringBuilder builder = new();
        builder.Append("BimLinks ").Append(BimLinks.Count).Append(" { ");
        foreach (var bimLink in BimLinks) builder.Append(bimLink).Append(", ");
        builder.Append('}');
        return builder.ToString();
    }

    public string ResourcesToString() {
        if (Resources == null) return "null";

        StringBuilder builder = new();
        builder.Append("Resources ").Append(Resources.Count).Append(" { ");
        foreach (var resource in Resources) builder.Append(resource).Append(", ");
        builder.Append('}');
        return builder.ToString();
    }
}
