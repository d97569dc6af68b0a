using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using TELSANIA.Library;
using TELSANIA.Resources;
using UnityEngine;
using VALVIDEX.Api.Forge;
using Xunit;

/// <summary>Job 7: the resource library's manifest and the resource data loaders, fetched from the backend stand-in.</summary>
public class ResourceLibraryTests
{
    public class Token : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => null;
    }

    static void Write(string root, string path, string text)
    {
        path = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public void TheLibraryListsTheManifestsResourcesAndTheLoadersFetchTheChangedOnes()
    {
        HeadlessPlayer.Init();
        var data = Directory.CreateTempSubdirectory().FullName;
        Write(data, "library/resources/manifest.json", @"{""files"":[{""path"":""plant/crane"",""Name"":""Crane"",""Guid"":""crane""}]}");
        Write(data, "oss/vb_resources_manifest/manifest.json", @"{""LastModifiedIndices"":[1],""Paths"":[""vb_resources_plant/crane""]}");
        Write(data, "oss/vb_resources_plant/crane.json", @"{""Name"":""Tower crane"",""Guid"":""crane"",""ModelFileName"":""crane.glb""}");
        using var backend = BackendServer.Start("--DataDir=" + data);
        string Host(string path) => backend.Url + "/" + path + "/";
        LorsaniaCloud.SetHosts(new LorsaniaHosts { Resources = new LorsaniaHost { Url = Host("resources") }, Consumption = new LorsaniaHost { Url = Host("consumption") } });
        var coroutines = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        var token = DispatchProxy.Create<IMainToken, Token>();
        using var forge = new TwoLeggedForgeApi(coroutines, token);
        using var signed = new ForgeApi(coroutines);
        try
        {
            var library = new ResourceLibrary(token, new Environments());
            bool initialized = false;
            library.OnInitialized(() => initialized = true);
            Assert.True(HeadlessPlayer.RunUntil(() => initialized, 500, 10));
            Assert.True(library.TryGetItem("crane", out var item));
            Assert.Equal(("Crane", "plant/crane"), (item.Name, item.Path));

            var loaders = new ResourceDataLoaders(new ResourceDataModificationRegistry(coroutines));
            loaders.ClearCachedData();
            bool loaded = false;
            loaders.Refresh(() => loaded = true);
            Assert.True(HeadlessPlayer.RunUntil(() => loaded, 500, 10));
            var crane = Assert.Single(loaders.ResourcesEnumerable);
            Assert.Equal(("vb_resources_plant", "crane.glb", "Tower crane"), (crane.bucketKey, crane.objectKey, crane.data?.Name));
        }
        finally { Object.DestroyImmediate(coroutines.gameObject); }
    }
}
