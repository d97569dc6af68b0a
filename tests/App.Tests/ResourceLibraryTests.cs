/*
 * Tests that the resource library reads its manifest and that the resource data loaders fetch
 * resources from the cloud manifest, keeping a local copy between sessions. Serve writes three
 * JSON manifests into a new temporary directory and starts a backend over that directory. It
 * points the cloud hosts at the backend and runs the session with a coroutine runner and a
 * do-nothing token. Load refreshes a set of loaders, waits for the callback and expects exactly
 * one resource. The later tests run Serve several times in a row and depend on the local manifest
 * file that a session leaves behind.
 */
using System;
using System.IO;
using System.Reflection;
using Player;
using TELSANIA.Library;
using TELSANIA.Resources;
using UnityEngine;
using VALVIDEX.Api.Forge;
using Xunit;

/// <summary>The resource library's manifest and the resource data loaders, fetched from the backend stand-in.</summary>
public class ResourceLibraryTests
{
    /// <summary>
    /// Every member called through this proxy returns null and does nothing else.
    /// </summary>
    public class Token : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => null;
    }

    /// <summary>Runs <paramref name="session"/> against a backend holding the library manifest, the cloud manifest at
    /// <paramref name="version"/> and the crane's JSON named <paramref name="crane"/>, with the APIs the project scene binds.</summary>
    static void Serve(int version, string crane, Action<CoroutineRunner, IMainToken> session)
    {
        HeadlessPlayer.Init();
        // Each Serve call gets a fresh directory, so the backend holds only the version and crane
        // name passed to that call.
        var data = Directory.CreateTempSubdirectory().FullName;
        void Write(string path, string text)
        {
            path = Path.Combine(data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
        Write("library/resources/manifest.json", @"{""files"":[{""path"":""plant/crane"",""Name"":""Crane"",""Guid"":""crane""}]}");
        // The single LastModifiedIndices entry carries the version. A later session that raises it
        // from 1 to 2 marks the crane as changed.
        Write("oss/vb_resources_manifest/manifest.json", $@"{{""LastModifiedIndices"":[{version}],""Paths"":[""vb_resources_plant/crane""]}}");
        Write("oss/vb_resources_plant/crane.json", $@"{{""Name"":""{crane}"",""Guid"":""crane"",""ModelFileName"":""crane.glb""}}");
        // The backend is disposed when Serve returns, after the finally block below has run.
        using var backend = BackendServer.Start("--DataDir=" + data);
        string Host(string path) => backend.Url + "/" + path + "/";
        LorsaniaCloud.SetHosts(new LorsaniaHosts { Resources = new LorsaniaHost { Url = Host("resources") }, Consumption = new LorsaniaHost { Url = Host("consumption") } });
        var coroutines = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        var token = DispatchProxy.Create<IMainToken, Token>();
        using var forge = new TwoLeggedForgeApi(coroutines, token);
        using var signed = new ForgeApi(coroutines);
        // Destroying the runner's game object stops the session's coroutines even if the session
        // throws, so none of them run on into the next Serve.
        try { session(coroutines, token); }
        finally { UnityEngine.Object.DestroyImmediate(coroutines.gameObject); }
    }

    static ResourceDataAndThumbnail Load(ResourceDataLoaders loaders)
    {
        bool loaded = false;
        // The callback only sets the flag, and RunUntil must report success. Assert.Single then
        // fails if the loaders hold zero resources or more than one.
        loaders.Refresh(() => loaded = true);
        Assert.True(HeadlessPlayer.RunUntil(() => loaded, 500, 10));
        return Assert.Single(loaders.ResourcesEnumerable);
    }

    [Fact]
    public void TheLibraryListsTheManifestsResourcesAndTheLoadersFetchTheChangedOnes() => Serve(1, "Tower crane", (coroutines, token) =>
    {
        var library = new ResourceLibrary(token, new Environments());
        bool initialized = false;
        library.OnInitialized(() => initialized = true);
        Assert.True(HeadlessPlayer.RunUntil(() => initialized, 500, 10));
        Assert.True(library.TryGetItem("crane", out var item));
        Assert.Equal(("Crane", "plant/crane"), (item.Name, item.Path));

        var loaders = new ResourceDataLoaders(new ResourceDataModificationRegistry(coroutines));
        // Clearing first means an earlier test's local copy cannot answer with an old name.
        loaders.ClearCachedData();
        var crane = Load(loaders);
        // The bucket key is the folder of the "vb_resources_plant/crane" path, the object key is
        // ModelFileName, and Name is the crane argument.
        Assert.Equal(("vb_resources_plant", "crane.glb", "Tower crane"), (crane.bucketKey, crane.objectKey, crane.data?.Name));
    });

    [Fact]
    public void ALaterSessionKeepsItsCopyUntilTheCloudManifestMovesOn()
    {
        var localManifest = FileModificationRegistry.GetPath(ResourceDataModificationRegistry.BucketKey, ResourceDataModificationRegistry.LocalFileName);
        Serve(1, "Tower crane", (coroutines, _) =>
        {
            var loaders = new ResourceDataLoaders(new ResourceDataModificationRegistry(coroutines));
            loaders.ClearCachedData();
            Assert.Equal("Tower crane", Load(loaders).data.Name);
            // The next session depends on this file, so the test waits for it to be written.
            Assert.True(HeadlessPlayer.RunUntil(() => File.Exists(localManifest), 500, 10));
        });
        // The index is still 1, so the loaders keep "Tower crane" even though the backend now
        // serves "Crawler crane".
        Serve(1, "Crawler crane", (coroutines, _) =>
            Assert.Equal("Tower crane", Load(new ResourceDataLoaders(new ResourceDataModificationRegistry(coroutines))).data.Name));
        // Index 2 differs from the saved one, so the crane is fetched again and the new name
        // appears.
        Serve(2, "Crawler crane", (coroutines, _) =>
            Assert.Equal("Crawler crane", Load(new ResourceDataLoaders(new ResourceDataModificationRegistry(coroutines))).data.Name));
    }

    /// <summary>The cache is cleared while the save after a download is still pending; the downloads that
    /// follow are saved to the local manifest all the same.</summary>
    [Fact]
    public void DownloadsAfterTheCacheIsClearedDuringAPendingSaveAreSavedAgain()
    {
        var localManifest = FileModificationRegistry.GetPath(ResourceDataModificationRegistry.BucketKey, ResourceDataModificationRegistry.LocalFileName);
        Serve(1, "Tower crane", (coroutines, _) =>
        {
            var registry = new ResourceDataModificationRegistry(coroutines);
            var loaders = new ResourceDataLoaders(registry);
            loaders.ClearCachedData();
            Assert.Equal("Tower crane", Load(loaders).data.Name);
            // This clears the cache while the save from the download above is still pending. The
            // frames that follow run with a condition that never holds, only to let the pending
            // work finish.
            loaders.ClearCachedData();
            HeadlessPlayer.RunUntil(() => false, 100, 10);
            Assert.False(File.Exists(localManifest));

            // New loaders share the same registry, and the next download must still produce the
            // local manifest.
            Assert.Equal("Tower crane", Load(new ResourceDataLoaders(registry)).data.Name);
            Assert.True(HeadlessPlayer.RunUntil(() => File.Exists(localManifest), 500, 10));
        });
    }
}
