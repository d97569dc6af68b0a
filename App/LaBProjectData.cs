/*
 * Activation event for one project, sent under the project path. Its object id joins the tenant
 * and project ids, so 4 and 7 give "4-7".
 */
using Newtonsoft.Json;

public class LaBProjectData : LaBEventData {
    public long TenantId;
    public long ProjectId;
    public bool IsActive;

    [JsonIgnore]
    public override string EventPath => Paths.project;

    public static string ObjectIdFor(long tenantId, long projectId) => $"{tenantId}-{projectId}";
    public override string ObjectId => ObjectIdFor(TenantId, ProjectId);
}
