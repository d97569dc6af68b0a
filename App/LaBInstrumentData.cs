/*
 * Activation event for one instrument, sent under the instrument path. Its object id joins the
 * tenant, project and instrument ids with hyphens; for example, 1, 2 and 3 give "1-2-3".
 */
using Newtonsoft.Json;

public class LaBInstrumentData : LaBEventData {
    public long TenantId;
    public long ProjectId;
    public long InstrumentId;
    public bool IsActive;

    [JsonIgnore]
    public override string EventPath => Paths.instrument;

    public static string ObjectIdFor(long tenantId, long projectId, long instrumentId) => $"{tenantId}-{projectId}-{instrumentId}";
    public override string ObjectId => ObjectIdFor(TenantId, ProjectId, InstrumentId);
}
