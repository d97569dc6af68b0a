using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TELVOZO.Win32;
using UnityEngine;
using Xunit;

/// <summary>
/// In the project scene as the start builds it: files dropped on the window are routed by
/// extension to the local import, which uploads them to the project's files.
/// </summary>
public class FileDropTests : IDisposable
{
    const string Email = "h13drop.files@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void ADroppedModelFileIsConfirmedAndUploadedToTheProjectFilesWhileAnUnknownFileIsLeftOut()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13drop Drops");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13drop Wharf");
        ProgramRun.OpenProject(Email, tenantId, "h13drop Wharf");
        var folder = Path.Combine(Path.GetTempPath(), "h13drop-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var (ifc, txt) = (Path.Combine(folder, "Pier.ifc"), Path.Combine(folder, "Notes.txt"));
        File.WriteAllText(ifc, "ISO-10303-21;");
        File.WriteAllText(txt, "notes");

        // Windows' drop message as the hook raises it; bringing the window to the front afterwards is a user32 call only Windows has.
        var hook = typeof(UnityDragAndDropHook).GetField("OnDroppedFiles", BindingFlags.Static | BindingFlags.NonPublic);
        var dropped = (Action<List<string>, POINT>)hook.GetValue(null);
        try { dropped(new List<string> { txt, ifc }, default); } catch (DllNotFoundException) { }

        var popup = ProgramRun.Popup("Import BIM");
        Assert.NotNull(popup);
        ProgramRun.Click(popup, "Import");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains("/project-file/")), 1000, 10));
        var sent = ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/project-file/")).Select(e => JObject.Parse((string)e["DataJson"])).Single();
        Assert.Equal(("Pier.ifc", Email), ((string)sent["FileName"], (string)sent["UploadedBy"]));
        using var client = new HttpClient();
        var read = JObject.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/files/tenants/{tenantId}/projects/{projectGuid}/readtoken?blobPath={sent["BucketKey"]}/{sent["ObjectKey"]}").Result);
        Assert.Equal("ISO-10303-21;", client.GetStringAsync((string)read["DownloadUrl"]).Result);
        Directory.Delete(folder, true);

        // The closed project leaves no one listening for drops.
        ProgramRun.Close();
        Assert.Null(hook.GetValue(null));
    }
}
