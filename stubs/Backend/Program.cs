// Stand-in for the app's backend (config, tenants, events with their SignalR hub, cloud files, object
// storage, conversions, automations) and for the outside services the program calls (sign-in, Forge
// and BIM 360, SensGrid, CRS look-up, the map key service, ArcGIS Online's map services, analytics). It binds 127.0.0.1 on the port
// given as last number argument (0 or none: any free port) and prints "Now listening on: URL". It keeps what
// it is sent (Store.cs; --DataDir=folder keeps it on disk) and answers from that. The programme
// conversion reads XER files (Xer.cs) and the model translation glTF/GLB files; other conversions,
// CRS, SensGrid, Forge and analytics are plain stand-ins: they accept the call and answer
// with what was stored for that route (a PUT to the same path stores an answer) or an empty but
// well-formed result. Sign-in issues unsigned tokens holding only the user's email (no licence claims).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var port = args.Select(a => int.TryParse(a, out var n) ? n : 0).LastOrDefault(n => n != 0);
var builder = WebApplication.CreateBuilder(args.Where(a => !int.TryParse(a, out _)).ToArray());
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.PropertyNameCaseInsensitive = true; });
builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
var store = new Store(builder.Configuration["DataDir"]);
builder.Services.AddSingleton(store);
var app = builder.Build();

string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string UserOf(HttpRequest r) => Tokens.EmailOf(r.Headers.Authorization);
async Task<byte[]> Body(HttpRequest r) { using var m = new MemoryStream(); await r.Body.CopyToAsync(m); return m.ToArray(); }
async Task<JsonNode> JsonBody(HttpRequest r) { var b = await Body(r); return b.Length == 0 ? null : JsonNode.Parse(b); }
IResult Raw(byte[] json) => Results.Bytes(json, "application/json");
IResult Answer(string key, string fallback) => store.Get("answers/" + key) is { } v ? Raw(v) : fallback == null ? Results.NotFound() : Results.Text(fallback, "application/json");
string Esc(string s) => Uri.EscapeDataString(s ?? "");
void Keep(string route, byte[] body) => store.Put($"sent/{route}/{DateTime.UtcNow:yyyyMMddHHmmssfffffff}", body);
long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
string SignedLink(HttpRequest r, string verb, string key)
{
    var exp = Now() + 3600;
    return $"{Base(r)}/blob?key={Esc(key)}&exp={exp}&sig={Tokens.Sign($"{verb}:{key}:{exp}")}";
}
void PutBlob(string key, byte[] data, string contentType)
{
    var old = store.Node("meta/" + key);
    store.Put(key, data);
    store.Write("meta/" + key, new Dictionary<string, object> { ["ContentType"] = contentType ?? "application/octet-stream", ["CreatedOn"] = old?["CreatedOn"]?.GetValue<DateTimeOffset>() ?? DateTimeOffset.UtcNow, ["LastModified"] = DateTimeOffset.UtcNow });
}
object BlobInfo(string key, byte[] data)
{
    var meta = store.Node("meta/" + key);
    return new { ContentLength = data.LongLength, ContentType = meta?["ContentType"]?.GetValue<string>(), CreatedOn = meta?["CreatedOn"]?.GetValue<DateTimeOffset>(), LastModified = meta?["LastModified"]?.GetValue<DateTimeOffset>(), ContentHash = MD5.HashData(data) };
}

app.MapGet("/", () => "Stand-in backend");

// ---- Config: region list, hosts with keys, versions.json and any other config file (PUT stores one).
app.MapGet("/config/{**file}", (string file, HttpRequest r) =>
{
    if (store.Get("config/" + file) is { } stored) return Raw(stored);
    var b = Base(r);
    object Host(string path, string key = "local") => new { Url = $"{b}/{path}", Key = key };
    return file switch
    {
        "regions.json" => Results.Json(new[] { new { Name = "local", DisplayName = "Local", TenantDetails = new { Name = "local", DisplayName = "Local", TenantId = "local", ClientId = "stand-in-client", TenantName = "standin", PolicyName = "signin" } } }),
        "hosts.json" => Results.Json(new
        {
            Consumption = Host("consumption/"), ConvertStart = Host("convert/"), Rhino = Host("rhino/"), ArPublish = Host("arpublish/"),
            Programme = Host("programme/"), Tenants = Host("api/"), Materials = Host("materials/"), Resources = Host("resources/"),
            CloudFiles = Host("files/"), Sensgrid = Host("sensgrid", "sensgrid"), GisAuthConfigs = Array.Empty<object>(), GisApiKey = "",
        }),
        "versions.json" => Results.Text("{}", "application/json"),
        _ => Results.NotFound(),
    };
});
app.MapPut("/config/{**file}", async (string file, HttpRequest r) => { store.Put("config/" + file, await Body(r)); return Results.Ok(); });

// ---- Sign-in (the tenant's authorize/token/logout, Forge three-legged, Brimeto and ArcGIS portals' authorize): the
// authorize page sends the browser back to redirect_uri with a code; the email is login_hint, else
// the SignInEmail setting, else the page asks for it.
IResult Authorize(HttpRequest r)
{
    var q = r.Query;
    string redirect = q["redirect_uri"], email = q["login_hint"];
    if (string.IsNullOrEmpty(email)) email = app.Configuration["SignInEmail"];
    if (string.IsNullOrEmpty(redirect)) return Results.BadRequest("redirect_uri is missing");
    if (string.IsNullOrEmpty(email))
    {
        var hidden = string.Concat(q.Where(kv => kv.Key != "login_hint").Select(kv => $"<input type=hidden name=\"{System.Net.WebUtility.HtmlEncode(kv.Key)}\" value=\"{System.Net.WebUtility.HtmlEncode(kv.Value)}\">"));
        return Results.Content($"<html><body><h1>Sign in (stand-in)</h1><form method=get>{hidden}<input name=login_hint type=email placeholder=email><button>Sign in</button></form></body></html>", "text/html");
    }
    var code = Tokens.Random();
    store.Write("auth/codes/" + code, new Dictionary<string, string> { ["email"] = email, ["challenge"] = q["code_challenge"], ["method"] = q["code_challenge_method"] });
    return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + Esc(code));
}
async Task<IResult> Token(HttpRequest r)
{
    var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
    string email = null, grant = form?["grant_type"];
    if (grant == "authorization_code")
    {
        var key = "auth/codes/" + form["code"];
        var c = store.Read<Dictionary<string, string>>(key, null);
        store.Delete(key);
        string verifier = form["code_verifier"], challenge = c?.GetValueOrDefault("challenge");
        var ok = c != null && (string.IsNullOrEmpty(challenge) || challenge == (c.GetValueOrDefault("method") == "S256" ? Tokens.Sha256(verifier ?? "") : verifier));
        email = ok ? c["email"] : null;
    }
    else if (grant == "refresh_token") email = store.Read<string>("auth/refresh/" + form["refresh_token"], null);
    if (email == null) return Results.BadRequest(new { error = "invalid_grant" });
    var refresh = grant == "refresh_token" ? (string)form["refresh_token"] : Tokens.Random();
    store.Write("auth/refresh/" + refresh, email);
    var jwt = Tokens.Jwt(email);
    return Results.Json(new { token_type = "Bearer", scope = (string)form["scope"], expires_in = 3600, ext_expires_in = 3600, access_token = jwt, refresh_token = refresh, id_token = jwt });
}
IResult Logout(HttpRequest r) => r.Query["post_logout_redirect_uri"] is { Count: > 0 } back ? Results.Redirect(back) : Results.Text("Signed out");
foreach (var prefix in new[] { "", "/{domain}/{policy}" })
{
    app.MapGet(prefix + "/oauth2/v2.0/authorize", Authorize);
    app.MapPost(prefix + "/oauth2/v2.0/token", Token);
    app.MapGet(prefix + "/oauth2/v2.0/logout", Logout);
}
app.MapGet("/forge/authentication/v2/authorize", Authorize);
app.MapGet("/brimeto/oauth/authorize", Authorize);
app.MapGet("/arcgis/sharing/rest/oauth2/authorize", Authorize);
app.MapPost("/arcgis/sharing/rest/oauth2/token", Token);
// ArcGIS Online's map services and items (its hosts point at /arcgis): each answers with a plain description, so a basemap
// served there can be had; any other path here answers 404.
app.MapGet("/arcgis/arcgis/rest/services/{**service}", (string service) => Results.Json(new { currentVersion = 11.3, serviceDescription = service }));
app.MapGet("/arcgis/home/item.html", (string id) => Results.Content($"<html><body>Item {System.Net.WebUtility.HtmlEncode(id)}</body></html>", "text/html"));
app.MapPost("/consumption/Bim360Token", Token);
app.MapPost("/consumption/BrimetoToken", Token);

// ---- Tenants and their users (the caller is the email in the bearer token).
List<Tenant> Tenants() => store.Read("tenants.json", new List<Tenant>());
List<Access> Accesses() => store.Read("access.json", new List<Access>());
app.MapGet("/api/tenants", (HttpRequest r) =>
{
    var user = UserOf(r);
    if (user == null) return Results.Unauthorized();
    var mine = Accesses().Where(a => a.userName.Equals(user, StringComparison.OrdinalIgnoreCase)).Select(a => a.tenantId).ToHashSet();
    return Results.Json(Tenants().Where(t => mine.Contains(t.tenantId)));
});
app.MapPost("/api/tenants", async (HttpRequest r) =>
{
    var user = UserOf(r);
    var name = (await JsonBody(r))?["TenantName"]?.GetValue<string>();
    if (user == null) return Results.Unauthorized();
    if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest();
    lock (store.Lock)
    {
        var tenants = Tenants();
        if (tenants.Any(t => t.tenantName.Equals(name, StringComparison.OrdinalIgnoreCase))) return Results.Conflict();
        // Tenant 1 is the tooltip tenant, so new tenants start at 2.
        var tenant = new Tenant(Math.Max(1, tenants.Select(t => t.tenantId).DefaultIfEmpty(1).Max()) + 1, name, user);
        tenants.Add(tenant);
        store.Write("tenants.json", tenants);
        store.Write("access.json", Accesses().Append(new Access(tenant.tenantId, user, user)).ToList());
        return Results.Json(tenant);
    }
});
app.MapGet("/api/tenants/{t:int}/users", (int t) => Results.Json(Accesses().Where(a => a.tenantId == t)));
app.MapPost("/api/tenants/{t:int}/users", async (int t, HttpRequest r) =>
{
    var user = UserOf(r);
    var emails = (await JsonBody(r))?["TenantUsers"]?.AsArray().Select(e => e.GetValue<string>()).ToList() ?? new();
    lock (store.Lock)
    {
        var all = Accesses();
        var added = emails.Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(e => !all.Any(a => a.tenantId == t && a.userName.Equals(e, StringComparison.OrdinalIgnoreCase)))
            .Select(e => new Access(t, e, user)).ToList();
        store.Write("access.json", all.Concat(added).ToList());
        return Results.Json(added);
    }
});
app.MapDelete("/api/tenants/{t:int}/users/{userName}", (int t, string userName) =>
{
    lock (store.Lock)
    {
        var all = Accesses();
        var removed = all.Where(a => a.tenantId == t && a.userName.Equals(userName, StringComparison.OrdinalIgnoreCase)).ToList();
        store.Write("access.json", all.Except(removed).ToList());
        return Results.Json(removed);
    }
});
app.MapDelete("/api/tenants/{t:int}/projects/{guid}", (int t, string guid) =>
{
    lock (store.Lock)
    {
        store.Write($"events/{t}.json", Events(t).Where(e => e.ProjectId != guid).ToList());
        foreach (var key in store.Keys($"files/{t}/{Esc(guid)}/")) { store.Delete(key); store.Delete("meta/" + key); }
    }
    return Results.Ok();
});

// ---- Events: POST stamps ids and pushes each event to the tenant's listeners under its object type
// (e.g. "project", "tooltip") and to the project's listeners under its project id.
List<Ev> Events(int t) => store.Read($"events/{t}.json", new List<Ev>());
app.MapGet("/api/tenants/{t:int}/negotiate", (int t, HttpRequest r) =>
    Results.Json(new { url = Base(r) + "/hubs/events", accessToken = Tokens.B64(JsonSerializer.SerializeToUtf8Bytes(new { t, u = UserOf(r) })) }));
app.MapPost("/api/tenants/{t:int}/events", async (int t, HttpRequest r, IHubContext<EventsHub> hub) =>
{
    var sent = JsonSerializer.Deserialize<List<Ev>>(await Body(r), Json.Options) ?? new();
    lock (store.Lock)
    {
        var next = store.Read<ulong>("events/next-id", 1);
        foreach (var e in sent) { e.Id = next++; e.Timestamp = DateTime.UtcNow.ToString("o"); e.User ??= UserOf(r); }
        store.Write("events/next-id", next);
        store.Write($"events/{t}.json", Events(t).Concat(sent).ToList());
    }
    var byMethod = sent.Where(e => e.MuteSignalR != true)
        .SelectMany(e => new[] { e.ObjectType, e.ProjectId }.Where(m => !string.IsNullOrEmpty(m)).Distinct().Select(m => (m, e)))
        .GroupBy(x => x.m, x => x.e);
    foreach (var g in byMethod) await hub.Clients.Group("t:" + t).SendAsync(g.Key, g.ToArray());
    return Results.Json(sent);
});
IEnumerable<Ev> Range(IEnumerable<Ev> events, HttpRequest r)
{
    var q = r.Query;
    if (ulong.TryParse(q["fromId"], out var from)) events = events.Where(e => e.Id >= from);
    if (ulong.TryParse(q["toId"], out var to)) events = events.Where(e => e.Id <= to);
    return events.OrderBy(e => e.Id);
}
app.MapGet("/api/tenants/{t:int}/events", (int t, string projectId, HttpRequest r) =>
    Results.Json(Range(Events(t).Where(e => projectId == null || e.ProjectId == projectId), r)));
// The view: the latest event of each key, for one object type or one project, paged by fromId/limit.
app.MapGet("/api/tenants/{t:int}/view", (int t, string objectType, string projectId, int? limit, HttpRequest r) =>
{
    var latest = Events(t).Where(e => (objectType == null || e.ObjectType == objectType) && (projectId == null || e.ProjectId == projectId))
        .GroupBy(e => e.Key).Select(g => g.MaxBy(e => e.Id));
    return Results.Json(Range(latest, r).Take(limit ?? int.MaxValue));
});
app.MapHub<EventsHub>("/hubs/events");

// ---- Cloud files: signed read/write links that point back here (/blob).
app.MapGet("/files/tenants/{t}/{**rest}", (string t, string rest, HttpRequest r) =>
{
    var parts = rest.Split('/');
    var raw = (r.QueryString.Value ?? "").TrimStart('?').Split('&').FirstOrDefault(s => s.StartsWith("blobPath="))?.Substring(9) ?? "";
    var path = raw.Split('/').Select(Uri.UnescapeDataString).ToArray();
    if (parts.Length != 3 || parts[0] != "projects" || path.Length != 2) return Results.BadRequest();
    // A missing project (null guid) gets a segment of its own, as the store keeps no empty segments.
    var key = $"files/{t}/{(parts[1].Length == 0 ? "_none" : Esc(parts[1]))}/{Esc(path[0])}/{Esc(path[1])}";
    if (parts[2] == "writetoken") return Results.Json(new { UploadUrl = SignedLink(r, "PUT", key), BlobInfo = (object)null });
    if (parts[2] != "readtoken") return Results.NotFound();
    // A file the project does not hold is read from the object storage bucket of that name, where the conversions write.
    if (store.Get(key) == null) key = OssKey(path[0], path[1]);
    return store.Get(key) is { } data ? Results.Json(new { DownloadUrl = SignedLink(r, "GET", key), BlobInfo = BlobInfo(key, data) }) : Results.NotFound();
});
bool Signed(HttpRequest r, string verb, string key) =>
    long.TryParse(r.Query["exp"], out var exp) && exp > Now() && r.Query["sig"] == Tokens.Sign($"{verb}:{key}:{exp}");
app.MapGet("/blob", (string key, HttpRequest r) =>
    !Signed(r, "GET", key) ? Results.StatusCode(403) : store.Get(key) is { } data ? Results.Bytes(data, "application/octet-stream") : Results.NotFound());
app.MapPut("/blob", async (string key, HttpRequest r) =>
{
    if (!Signed(r, "PUT", key)) return Results.StatusCode(403);
    PutBlob(key, await Body(r), r.ContentType);
    return Results.StatusCode(201);
});

// ---- Object storage behind the two-legged Forge calls (one endpoint, the action picks the operation).
string OssKey(string bucket, string obj) => $"oss/{Esc(bucket)}/{Esc(obj)}";
string Sha1(byte[] data) => Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
object OssObject(HttpRequest r, string bucket, string obj, byte[] data) => new
{
    bucketKey = bucket, objectKey = obj, objectId = $"urn:adsk.objects:os.object:{bucket}/{obj}",
    sha1 = Sha1(data), size = data.Length, contentType = "application/octet-stream",
    location = SignedLink(r, "GET", OssKey(bucket, obj)),
};
app.MapPost("/consumption/TwoLeggedApi", async (HttpRequest r) =>
{
    var body = await JsonBody(r);
    string action = body?["action"]?.ToString(), bucket = body?["bucketKey"]?.ToString(), obj = body?["objectKey"]?.ToString();
    var data = obj == null ? null : store.Get(OssKey(bucket, obj));
    switch (action)
    {
        case "createbucket":
            lock (store.Lock)
            {
                if (store.Get("ossbuckets/" + Esc(bucket)) != null) return Results.Conflict(new { reason = "Bucket already exists" });
                var created = new { bucketKey = bucket, bucketOwner = UserOf(r), createdDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), permissions = Array.Empty<object>(), policyKey = body?["policyKey"]?.ToString() };
                store.Write("ossbuckets/" + Esc(bucket), created);
                return Results.Json(created);
            }
        case "bucketobjects":
            var prefix = $"oss/{Esc(bucket)}/";
            return Results.Json(new { items = store.Keys(prefix).Select(k => OssObject(r, bucket, Uri.UnescapeDataString(k[prefix.Length..]), store.Get(k))), next = (string)null });
        case "signeddownload":
            return data == null ? Results.NotFound(new { reason = "Object not found" }) : Results.Json(new { status = "complete", url = SignedLink(r, "GET", OssKey(bucket, obj)), size = data.Length, sha1 = Sha1(data) });
        case "signeddownloadbatch":
            var results = (body?["objectKeys"]?.AsArray() ?? new JsonArray()).Select(k => k.GetValue<string>()).Distinct().ToDictionary(k => k, k =>
                store.Get(OssKey(bucket, k)) != null ? new { status = "complete", url = SignedLink(r, "GET", OssKey(bucket, k)) } : new { status = "error", url = (string)null });
            return Results.Json(new { results });
        case "signedupload":
            var expires = DateTime.UtcNow.AddHours(1);
            return Results.Json(new { uploadKey = Tokens.Random(), urls = new[] { SignedLink(r, "PUT", OssKey(bucket, obj)) }, uploadExpiration = expires, urlExpiration = expires });
        case "signeduploadcomplete":
            return data == null ? Results.BadRequest(new { reason = "Nothing was uploaded" }) : Results.Json(OssObject(r, bucket, obj, data));
        default:
            return Results.BadRequest(new { reason = "Unknown action " + action });
    }
});

// ---- Material and resource libraries (GET serves a file; PUT stores one). A library given no manifest is empty.
app.MapGet("/{lib:regex(^(materials|resources)$)}/vb_get_file", (string lib, string filePath) =>
    store.Get($"library/{lib}/{Esc(filePath)}") is { } data ? Results.Bytes(data, "application/octet-stream")
    : filePath == "manifest.json" ? Results.Text("{\"files\":[]}", "application/json") : Results.NotFound());
app.MapPut("/{lib:regex(^(materials|resources)$)}/vb_get_file", async (string lib, string filePath, HttpRequest r) =>
{
    store.Put($"library/{lib}/{Esc(filePath)}", await Body(r));
    return Results.Ok();
});

// ---- Model conversion (SVF to GLB): the GLB made from the translated upload that the request's urn names (see
// ConvertBim360ToSvf) with its mapping and properties (Objects below), written to the bucket "{bucketPrefix}_glb" as
// "{its SHA-1}.glb", ".mapping.json" and ".properties.json.gz", else the output stored for the urn (a PUT with ?urn=). With an output the job is answered Pending and its stored status is Completed with that
// output; with none it reports Failed. Its status URL answers the stored job, and a PUT there stores another.
app.MapPost("/convert/ConvertSvfToGlb", async (HttpRequest r) =>
{
    var id = Guid.NewGuid().ToString("N");
    var body = await Body(r);
    Keep("ConvertSvfToGlb", body);
    var request = JsonNode.Parse(body);
    var output = store.Node("answers/convert/" + Esc(request?["urn"]?.ToString()));
    if (output == null && Glb(Upload(r, request?["urn"]?.ToString())) is { } upload)
    {
        var (glb, mapping, properties) = Objects(upload, Encoding.UTF8.GetString(Tokens.UnB64(request["urn"].ToString())).Split('/').Last());
        var (bucket, key) = ($"{request["bucketPrefix"]}_glb", Sha1(glb));
        PutBlob(OssKey(bucket, key + ".glb"), glb, "model/gltf-binary");
        PutBlob(OssKey(bucket, key + ".mapping.json"), mapping, "application/json");
        PutBlob(OssKey(bucket, key + ".properties.json.gz"), properties, "application/gzip");
        output = new JsonObject { ["status"] = "success", ["bucketKey"] = bucket, ["glbKey"] = key + ".glb", ["mappingKey"] = key + ".mapping.json", ["propertiesKey"] = key + ".properties.json.gz" };
    }
    object Status(string runtimeStatus) => new { instanceId = id, runtimeStatus, output, httpManagement = new { statusQueryGetUri = $"{Base(r)}/convert/status/{id}" } };
    store.Write("jobs/convert/" + id, Status(output == null ? "Failed" : "Completed"));
    return Results.Json(Status(output == null ? "Failed" : "Pending"));
});
app.MapPut("/convert/ConvertSvfToGlb", async (string urn, HttpRequest r) => { store.Put("answers/convert/" + Esc(urn), await Body(r)); return Results.Ok(); });
app.MapGet("/convert/status/{id}", (string id) => store.Get("jobs/convert/" + id) is { } v ? Raw(v) : Results.NotFound());
app.MapPut("/convert/status/{id}", async (string id, HttpRequest r) => { store.Put("jobs/convert/" + id, await Body(r)); return Results.Ok(); });

// ---- AR publishing: the publish request is kept (a GET lists the kept ones); the stand-in publishes nothing.
app.MapPost("/arpublish/publish", async (HttpRequest r) => { Keep("arpublish", await Body(r)); return Results.Ok(); });
app.MapGet("/arpublish/publish", () => Results.Json(store.Keys("sent/arpublish/").Select(k => store.Node(k))));

// ---- Programme conversion: keeps the (gzip) upload and answers the programme file of that content
// (same id as the client's ProgrammeFile.WithUniqueIdFromBytes), whose object "{id}.programme_v01.json" in the bucket
// is the programme JSON that Xer.cs makes of a Primavera XER file. Other schedules (.mpp, .pp: binary, no reader here)
// and a file that is no XER answer a failed conversion (422).
app.MapPut("/programme/convert", async (string fileName, string bucketKey, HttpRequest r) =>
{
    var data = await Body(r);
    if (r.Headers.ContentEncoding == "gzip")
    {
        using var unzipped = new MemoryStream();
        using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress)) await gz.CopyToAsync(unzipped);
        data = unzipped.ToArray();
    }
    var keyed = data.Concat(Encoding.UTF8.GetBytes(bucketKey ?? "")).Append((byte)1).ToArray();
    var uniqueId = new Guid(MD5.HashData(keyed)).ToString();
    PutBlob(OssKey(bucketKey, $"{uniqueId}.{fileName}"), data, null);
    if (!Path.GetExtension(fileName ?? "").Equals(".xer", StringComparison.OrdinalIgnoreCase)) return Results.UnprocessableEntity($"No reader for {Path.GetExtension(fileName)} files");
    byte[] programme;
    try { programme = Encoding.UTF8.GetBytes(Xer.Programme(Encoding.UTF8.GetString(data), fileName).ToJsonString()); }
    catch (Exception e) { return Results.UnprocessableEntity("Not a readable XER file: " + e.Message); }
    PutBlob(OssKey(bucketKey, $"{uniqueId}.programme_v01.json"), programme, "application/json");
    return Results.Json(new { BucketKey = bucketKey, UniqueId = uniqueId });
});

// ---- BIM 360 to SVF: the Forge stand-in's manifest stored for the urn, else the translation of the upload the urn
// (or the request's bucket and object) names: a glTF or GLB file, which the stand-in can read, gets a manifest with its
// SVF derivative; any other file, or none, a failed manifest with no derivatives.
app.MapPut("/consumption/ConvertBim360ToSvf", async (HttpRequest r) =>
{
    var body = await JsonBody(r);
    Keep("ConvertBim360ToSvf", Encoding.UTF8.GetBytes(body?.ToJsonString() ?? ""));
    var urn = body?["urn"]?.ToString();
    if (string.IsNullOrEmpty(urn)) urn = Tokens.B64(Encoding.UTF8.GetBytes($"urn:adsk.objects:os.object:{body?["bucketKey"]}/{body?["objectKey"]}"));
    if (store.Get($"answers/forge/modelderivative/v2/designdata/{urn}/manifest") is { } manifest) return Raw(manifest);
    if (Glb(Upload(r, urn)) == null) return Results.Json(new { type = "manifest", urn, status = "failed", progress = "complete", derivatives = Array.Empty<object>() });
    var svf = new { type = "geometry", role = "3d", mime = "application/autodesk-svf", status = "success", progress = "complete", urn = $"urn:adsk.viewing:fs.file:{urn}/output/0/0.svf" };
    return Results.Json(new { type = "manifest", urn, status = "success", progress = "complete",
        derivatives = new[] { new { name = body?["objectKey"]?.ToString(), outputType = "svf", status = "success", progress = "complete", children = new[] { svf } } } });
});
// The upload an object's urn (base64url of "urn:adsk.objects:os.object:{bucket}/{object}") names: the newest file of that
// bucket and object in the projects of the caller's tenants (a local import's upload), else the stored object.
byte[] Upload(HttpRequest r, string urn)
{
    const string prefix = "urn:adsk.objects:os.object:";
    string name;
    try { name = Encoding.UTF8.GetString(Tokens.UnB64(urn ?? "")); } catch (FormatException) { return null; }
    var slash = name.IndexOf('/');
    if (!name.StartsWith(prefix) || slash < 0) return null;
    var (bucket, obj) = (name[prefix.Length..slash], name[(slash + 1)..]);
    var tenants = Accesses().Where(a => a.userName.Equals(UserOf(r), StringComparison.OrdinalIgnoreCase)).Select(a => $"files/{a.tenantId}/").ToList();
    var newest = store.Keys("files/").Where(k => tenants.Any(t => k.StartsWith(t)) && k.EndsWith($"/{Esc(bucket)}/{Esc(obj)}"))
        .MaxBy(k => store.Node("meta/" + k)?["LastModified"]?.GetValue<DateTimeOffset>());
    return store.Get(newest ?? OssKey(bucket, obj));
}
// The GLB of a glTF or GLB file: a GLB as it is, a glTF whose buffers are inline (data: URIs) as the JSON chunk of a GLB;
// null for any other file.
byte[] Glb(byte[] data)
{
    if (data is { Length: >= 12 } && BitConverter.ToUInt32(data, 0) == 0x46546C67) return data;
    try
    {
        var gltf = JsonNode.Parse(data);
        if (gltf["asset"] == null || gltf["buffers"]?.AsArray().Any(b => b?["uri"]?.GetValue<string>()?.StartsWith("data:") != true) == true) return null;
    }
    catch (Exception) { return null; }
    return GlbOf(data, Array.Empty<byte>());
}
// A GLB of this JSON chunk (padded with spaces) followed by the chunks after it (a GLB's binary chunk, or none).
byte[] GlbOf(byte[] json, byte[] chunks)
{
    json = json.Concat(Enumerable.Repeat((byte)' ', (4 - json.Length % 4) % 4)).ToArray();
    return new[] { 0x46546C67u, 2u, (uint)(20 + json.Length + chunks.Length), (uint)json.Length, 0x4E4F534Au }.SelectMany(u => BitConverter.GetBytes(u)).Concat(json).Concat(chunks).ToArray();
}

// The objects of a GLB as the conversion hands them over: each node with a mesh is an object (entity 1, 2, ... in node
// order, named by the node; entity 0 is the model, named by its file). The GLB gives each such node its own copy of its
// mesh whose TEXCOORD_1 holds the object's id (the bits of u) at every vertex, which the app's mapping reads; the mapping
// lists each node's id, and the properties (gzip JSON) name the objects (value i, and the attribute Item.Name) and nest them
// under the model.
(byte[] glb, byte[] mapping, byte[] properties) Objects(byte[] glb, string model)
{
    var jsonLength = BitConverter.ToInt32(glb, 12);
    var gltf = JsonNode.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength)).AsObject();
    var (meshes, accessors, views) = (gltf["meshes"]?.AsArray(), (gltf["accessors"] ??= new JsonArray()).AsArray(), (gltf["bufferViews"] ??= new JsonArray()).AsArray());
    var buffer = (gltf["buffers"] ??= new JsonArray()).AsArray();
    var (values, entities, children, mapping, ids) = (new JsonArray(model), new JsonArray(), new JsonArray(), new JsonArray(), new MemoryStream());
    JsonObject Entity(int parent) => new() { ["nameId"] = entities.Count, ["parentId"] = parent, ["attributeIds"] = new JsonArray(0), ["valueIds"] = new JsonArray(entities.Count) };
    entities.Add(Entity(-1));
    foreach (var (node, i) in (gltf["nodes"]?.AsArray() ?? new JsonArray()).Select((n, i) => (n, i)).Where(n => n.n?["mesh"] != null))
    {
        var (id, name, mesh) = (entities.Count, node["name"]?.ToString() ?? $"Node-{i}", meshes[node["mesh"].GetValue<int>()].DeepClone());
        values.Add(name);
        entities.Add(Entity(0));
        children.Add(new JsonObject { ["objectid"] = id, ["name"] = name });
        mapping.Add(new JsonArray(new JsonObject { ["name"] = id }));
        foreach (var primitive in mesh["primitives"].AsArray())
        {
            var count = accessors[primitive["attributes"]["POSITION"].GetValue<int>()]["count"].GetValue<int>();
            views.Add(new JsonObject { ["buffer"] = buffer.Count, ["byteOffset"] = ids.Length, ["byteLength"] = count * 8 });
            accessors.Add(new JsonObject { ["bufferView"] = views.Count - 1, ["componentType"] = 5126, ["count"] = count, ["type"] = "VEC2" });
            primitive["attributes"]["TEXCOORD_1"] = accessors.Count - 1;
            for (var v = 0; v < count; v++) ids.Write(BitConverter.GetBytes(id).Concat(new byte[4]).ToArray());
        }
        meshes.Add(mesh);
        node["mesh"] = meshes.Count - 1;
    }
    buffer.Add(new JsonObject { ["byteLength"] = ids.Length, ["uri"] = "data:application/octet-stream;base64," + Convert.ToBase64String(ids.ToArray()) });
    var all = Enumerable.Range(0, entities.Count).Select(e => (JsonNode)e);
    var nameAttribute = new JsonObject { ["category"] = "Item", ["name"] = "Name", ["displayName"] = "Name", ["valid"] = true, ["entitieIds"] = new JsonArray(all.ToArray()), ["valueIds"] = new JsonArray(all.ToArray()) };
    var properties = new JsonObject { ["values"] = values, ["attributes"] = new JsonArray(nameAttribute), ["entities"] = entities,
        ["hierarchy"] = new JsonObject { ["objectid"] = 0, ["name"] = model, ["objects"] = children } };
    using var zipped = new MemoryStream();
    using (var gz = new GZipStream(zipped, CompressionLevel.Fastest, true)) gz.Write(Encoding.UTF8.GetBytes(properties.ToJsonString()));
    return (GlbOf(Encoding.UTF8.GetBytes(gltf.ToJsonString()), glb[(20 + jsonLength)..]), Encoding.UTF8.GetBytes(new JsonObject { ["Offset"] = new JsonArray(0, 0, 0), ["Mapping"] = mapping }.ToJsonString()), zipped.ToArray());
}

// ---- Other consumption routes: analytics, TrimBim upload trigger, CRS look-up, map key service,
// model derivative thumbnails. Each keeps what it is sent; PUT to the same path stores its answer.
var consumptionDefaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    ["UserpilotIdentify"] = "{}", ["UserpilotTrack"] = "{}", ["TrimBimUploader"] = "{}", ["GetCesiumIonAsset"] = "{}",
    ["MapTilerGetRegion"] = "{\"features\":[]}", ["MapTilerGetCRSInRegion"] = "{\"results\":[],\"total\":0}", ["MapTilerGetOffset"] = "{\"results\":[]}",
    ["GetModelDerivative"] = null,
};
app.MapPost("/consumption/{name}", async (string name, HttpRequest r) =>
{
    if (!consumptionDefaults.TryGetValue(name, out var fallback)) return Results.NotFound();
    Keep(name, await Body(r));
    return Answer("consumption/" + name.ToLowerInvariant(), fallback);
});
app.MapPut("/consumption/{name}", async (string name, HttpRequest r) => { store.Put("answers/consumption/" + name.ToLowerInvariant(), await Body(r)); return Results.Ok(); });

// ---- Automations (Grasshopper definitions): stored tools. Generation runs no definition: a job for a stored tool
// writes the plainest IFC of its inputs (Ifc below) as "{job id}.ifc" into the request's bucket and is complete at
// once; a job for a tool not stored reports a completed error. A PUT to a job's status stores another.
app.MapGet("/rhino/generators", () => Results.Json(new { tools_v2 = store.Keys("rhino/tools/").Select(k => store.Node(k)) }));
app.MapGet("/rhino/generators/{name}/definition", (string name) =>
    store.Get("rhino/definitions/" + Esc(name)) is { } v ? Results.Bytes(v, "application/xml") : Results.NotFound());
app.MapPost("/rhino/tools/add", async (HttpRequest r) =>
{
    var b = await JsonBody(r);
    var name = b?["name"]?.GetValue<string>();
    if (string.IsNullOrEmpty(name)) return Results.BadRequest();
    var visible = store.Node("rhino/tools/" + Esc(name))?["visible"]?.GetValue<bool>() ?? false;
    store.Write("rhino/tools/" + Esc(name), new JsonObject
    {
        ["name"] = name, ["selection_type"] = b["selectionType"]?.DeepClone(), ["parameters"] = b["parameters"]?.DeepClone(),
        ["output_type"] = b["outputType"]?.DeepClone(), ["owner"] = b["owner"]?.DeepClone(), ["cut_terrain"] = b["cutTerrain"]?.DeepClone(),
        ["visible"] = visible, ["successful"] = true,
    });
    store.Put("rhino/definitions/" + Esc(name), Encoding.UTF8.GetBytes(b["definition"]?.GetValue<string>() ?? ""));
    return Results.Ok(new { });
});
app.MapPost("/rhino/tools/remove", async (HttpRequest r) =>
{
    var name = Esc((await JsonBody(r))?["name"]?.GetValue<string>());
    return store.Delete("rhino/tools/" + name) | store.Delete("rhino/definitions/" + name) ? Results.Ok(new { }) : Results.NotFound();
});
app.MapPut("/rhino/tools/visibility", async (HttpRequest r) =>
{
    var b = await JsonBody(r);
    var key = "rhino/tools/" + Esc(b?["name"]?.GetValue<string>());
    lock (store.Lock)
    {
        if (store.Node(key) is not JsonObject tool) return Results.NotFound();
        tool["visible"] = b["visible"]?.GetValue<bool>() ?? false;
        store.Write(key, tool);
    }
    return Results.Ok(new { });
});
// The IFC (STEP text) of a request: the project and one annotation named OutputName, whose shape is the outline of the
// "Points" parameter as one polyline, in metres.
byte[] Ifc(JsonNode request)
{
    const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
    string IfcGuid() { var n = new System.Numerics.BigInteger(Guid.NewGuid().ToByteArray(), true); return "'" + string.Concat(Enumerable.Range(0, 22).Reverse().Select(i => digits[(int)((n >> (6 * i)) & 63)])) + "'"; }
    var name = "'" + (request?["OutputName"]?.GetValue<string>() ?? "").Replace("'", "''") + "'";
    var points = request?["Parameters"]?["Points"]?.AsArray().Select(p => "IFCCARTESIANPOINT((" + string.Join(",",
        p.AsArray().Select(c => c.GetValue<double>().ToString("0.0##########", System.Globalization.CultureInfo.InvariantCulture))) + "))").ToList() ?? new();
    var data = new List<string> { $"IFCPROJECT({IfcGuid()},$,{name},$,$,$,$,(#2),#3)", "IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#4,$)",
        "IFCUNITASSIGNMENT((#5))", "IFCAXIS2PLACEMENT3D(#6,$,$)", "IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.)", "IFCCARTESIANPOINT((0.,0.,0.))", "IFCLOCALPLACEMENT($,#4)",
        $"IFCANNOTATION({IfcGuid()},$,{name},$,$,#7,#9)", "IFCPRODUCTDEFINITIONSHAPE($,$,(#10))", "IFCSHAPEREPRESENTATION(#2,'Annotation','Curve3D',(#11))",
        "IFCPOLYLINE((" + string.Join(",", points.Select((_, i) => $"#{12 + i}")) + "))" };
    return Encoding.UTF8.GetBytes(string.Join("\n", new[] { "ISO-10303-21;", "HEADER;", "FILE_DESCRIPTION(('ViewDefinition [ReferenceView]'),'2;1');",
        $"FILE_NAME({name},'{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}',(''),(''),'','','');", "FILE_SCHEMA(('IFC4'));", "ENDSEC;", "DATA;" }
        .Concat(data.Concat(points).Select((e, i) => $"#{i + 1}={e};")).Concat(new[] { "ENDSEC;", "END-ISO-10303-21;", "" })));
}
app.MapPost("/rhino/generate", async (HttpRequest r) =>
{
    var id = Guid.NewGuid().ToString();
    var body = await Body(r);
    Keep("generate", body);
    var request = JsonNode.Parse(body);
    var tool = request?["ToolName"]?.GetValue<string>();
    var stored = store.Node("rhino/tools/" + Esc(tool)) != null;
    if (stored) PutBlob(OssKey(request["BucketKey"]?.GetValue<string>(), id + ".ifc"), Ifc(request), "application/x-step");
    store.Write("rhino/jobs/" + id, stored ? new { status = "Completed", message = "", complete = true, error = false }
        : new { status = "Failed", message = $"No definition named {tool}", complete = true, error = true });
    return Results.Json(new { ID = id });
});
app.MapGet("/rhino/status/{id}", (string id) => store.Get("rhino/jobs/" + id) is { } v ? Raw(v) : Results.NotFound());
app.MapPut("/rhino/status/{id}", async (string id, HttpRequest r) => { store.Put("rhino/jobs/" + id, await Body(r)); return Results.Ok(); });

// ---- Forge / BIM 360 data management and model derivative: empty listings, no translations.
app.MapGet("/forge/{**rest}", (string rest) => Answer("forge/" + rest,
    rest.EndsWith("/manifest") ? $"{{\"type\":\"manifest\",\"urn\":\"{rest.Split('/')[^2]}\",\"status\":\"failed\",\"progress\":\"complete\",\"derivatives\":[]}}"
    : rest.EndsWith("/properties") ? "{\"data\":{\"type\":\"properties\",\"collection\":[]}}" : "{\"data\":[]}"));
app.MapPost("/forge/modelderivative/v2/designdata/job", async (HttpRequest r) =>
{
    var body = await JsonBody(r);
    Keep("forge-job", Encoding.UTF8.GetBytes(body?.ToJsonString() ?? ""));
    return Results.Json(new { result = "created", urn = body?["input"]?["urn"]?.ToString() });
});
app.MapPut("/forge/{**rest}", async (string rest, HttpRequest r) => { store.Put("answers/forge/" + rest, await Body(r)); return Results.Ok(); });

// ---- Brimeto Connect: stored listings (projects, folder items, file status), [] when none; a PUT stores one.
app.MapGet("/brimeto/api/{**rest}", (string rest) => Answer("brimeto/" + rest, "[]"));
app.MapPut("/brimeto/api/{**rest}", async (string rest, HttpRequest r) => { store.Put("answers/brimeto/" + rest, await Body(r)); return Results.Ok(); });

// ---- SensGrid: stored listings ([] or {"data":[]} when none); a posted alert is kept and pushed as
// "Alert Received" to the project's alert hub.
app.MapGet("/sensgrid/lab/api/{**rest}", (string rest) => Answer("sensgrid/" + rest.ToLowerInvariant(), rest.StartsWith("dx/", StringComparison.OrdinalIgnoreCase) ? "{\"data\":[]}" : "[]"));
app.MapPut("/sensgrid/lab/api/{**rest}", async (string rest, HttpRequest r) => { store.Put("answers/sensgrid/" + rest.ToLowerInvariant(), await Body(r)); return Results.Ok(); });
app.MapPost("/sensgrid/lab/api/instrudata/{**rest}", (string rest) => Answer("sensgrid/instrudata/" + rest.ToLowerInvariant(), "{\"data\":[]}"));
app.MapPost("/sensgrid/lab/api/dx/prjAlert/{t}/{p}", async (string t, string p, HttpRequest r, IHubContext<AlertsHub> hub) =>
{
    var alert = await JsonBody(r);
    var key = $"answers/sensgrid/dx/prjalert/{t}/{p}".ToLowerInvariant();
    lock (store.Lock)
    {
        var doc = store.Node(key) as JsonObject ?? new JsonObject { ["data"] = new JsonArray() };
        doc["data"].AsArray().Add(alert?.DeepClone());
        store.Put(key, Encoding.UTF8.GetBytes(doc.ToJsonString()));
    }
    await hub.Clients.Group($"{t}/{p}").SendAsync("Alert Received", alert);
    return Results.Ok(new { });
});
app.MapHub<AlertsHub>("/sensgrid/v2/signalr/alerts/lab/{t}/{p}");

await app.StartAsync();
foreach (var address in app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses)
    Console.WriteLine("Now listening on: " + address);
await app.WaitForShutdownAsync();

namespace Backend
{
    public record Tenant(int tenantId, string tenantName, string tenantCreator);
    public record Access(int tenantId, string userName, string accessCreator);

    /// <summary>An event as the client's BaseEvent writes it.</summary>
    public class Ev
    {
        public ulong Id { get; set; }
        public string Timestamp { get; set; }
        public string User { get; set; }
        public string Key { get; set; }
        public string DataJson { get; set; }
        public string ProjectId { get; set; }
        public string ObjectType { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public bool? MuteSignalR { get; set; }
    }

    /// <summary>Events hub: the negotiate token names the tenant whose listeners the connection joins.</summary>
    public class EventsHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            try
            {
                // The .NET client sends the token as a bearer header, browsers as access_token.
                var request = Context.GetHttpContext().Request;
                string token = request.Query["access_token"];
                if (string.IsNullOrEmpty(token)) token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
                token = token.Replace('-', '+').Replace('_', '/');
                var t = JsonNode.Parse(Convert.FromBase64String(token.PadRight(token.Length + (4 - token.Length % 4) % 4, '=')))["t"].GetValue<int>();
                await Groups.AddToGroupAsync(Context.ConnectionId, "t:" + t);
            }
            catch (Exception) { Context.Abort(); }
        }
    }

    /// <summary>SensGrid alerts hub: one group per tenant/project of the hub path.</summary>
    public class AlertsHub : Hub
    {
        public override Task OnConnectedAsync()
        {
            var http = Context.GetHttpContext();
            return Groups.AddToGroupAsync(Context.ConnectionId, $"{http.GetRouteValue("t")}/{http.GetRouteValue("p")}");
        }
    }
}
