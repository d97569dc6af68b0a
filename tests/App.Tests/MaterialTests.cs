/*
 * Checks material handling from two sides. The first test serves a one-file material library from
 * a temporary backend and wires the material data, library and controllers to an in-memory event
 * service. It then checks that creating, deleting and assigning materials send events under the
 * project key and update the data and the selection. The second test imports the same glTF
 * material from a folder and converts it back, checking that its specular-glossiness factors come
 * through. The Gltf constant is used both as the library's brick.gltf and as the imported file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Material changes go out and come back as events; glTF material import and export.</summary>
public class MaterialTests
{
    // One triangle (a data URI buffer) with a specular-glossiness material.
    const string Gltf = @"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],
""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0},""material"":0}]}],
""materials"":[{""name"":""Brick"",""extensions"":{""KHR_materials_pbrSpecularGlossiness"":{""diffuseFactor"":[0.2,0.4,0.6,1],""specularFactor"":[0.5,0.5,0.5],""glossinessFactor"":0.3}}}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}";

    /// <summary>
    /// Gives MaterialLibrary an IMainToken without a signed-in user: the proxy answers every call
    /// with null, whatever the method.
    /// </summary>
    public class Token : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => null;
    }

    [Fact]
    public void CreatedDeletedAndAssignedMaterialsGoOutAndComeBackAsEvents()
    {
        HeadlessPlayer.Init();
        // The backend reads this folder, where the manifest lists brick.gltf under the guid
        // "brick", the key the material data is later checked for.
        var data = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(data, "library", "materials"));
        File.WriteAllText(Path.Combine(data, "library", "materials", "manifest.json"), @"{""files"":[{""path"":""brick.gltf"",""date"":""2026-01-01T00:00:00Z"",""name"":""Brick"",""guid"":""brick""}]}");
        File.WriteAllText(Path.Combine(data, "library", "materials", "brick.gltf"), Gltf);
        using var backend = BackendServer.Start("--DataDir=" + data);
        // Materials are fetched from the backend's /materials/ path. The host settings, the
        // feature level and the materials switch are all set before any controller is built.
        LorsaniaCloud.SetHosts(new LorsaniaHosts { Materials = new LorsaniaHost { Url = backend.Url + "/materials/", Key = "k" } });
        Features.Application.Level = FeatureLevel.Full;
        MaterialPreferences.MaterialsEnabled.Value = true;
        var coroutines = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        var events = new FakeEventService();
        // The error handler rethrows, so a failing event fails the test. "p1" is the project part
        // that starts every event key, as in "p1/material/red/new".
        IEventSourcingApi api = new EventSourcingApi(events, new FakeViewService(), new EventCallbacks(), e => throw e, new ProjectStringGuid("p1"));
        var manager = new ProjectObjectManager(null);
        var projectObjects = new ProjectObjectController(null, null, null, new ProjectObjectLoader(), manager, null);
        var library = new MaterialLibrary(DispatchProxy.Create<IMainToken, Token>(), new Environments());
        var datas = new MaterialDatas();
        // These using declarations end with the method, so the finally block destroys the
        // coroutine runner first. Customization, the data controller, the selection and the
        // backend are then disposed, in that reverse order.
        using var selection = new Selection();
        using var datasController = new MaterialDatasController(datas, library, projectObjects, manager, api, selection);
        using var customization = new MaterialCustomizationController(api, manager, projectObjects, library, datas, datasController, new ModelVisibilityController(null), coroutines);
        try
        {
            // Nothing is created until the library manifest has loaded into the material data.
            Assert.True(HeadlessPlayer.RunUntil(() => datas.AreMaterialsInitialised, 500, 10));
            Assert.True(datas.ContainsKey("brick"));

            datasController.Create(new MaterialCreateData { InstanceGuid = "red", SourceGuid = "brick", Name = "Red brick", Color = new VBColor32(200, 0, 0, 255), DoubleSided = true });
            // Read takes the first stored event, so creation must be the first thing sent.
            Assert.Equal("p1/material/red/new", FakeEventService.Read(events.Store[0]).Key);
            var red = datas["red"];
            Assert.Equal(("Red brick", true, true), (red.Name, red.IsCopy, red.IsDoubleSided));
            Assert.Contains((ISelectable)red, selection);

            // Deleting drops the copy both from the data and from the selection it joined on
            // creation.
            datasController.Delete("red");
            Assert.False(datas.ContainsKey("red"));
            Assert.Empty(selection);

            // Another client's assignment names the material: it is fetched from the library and imported.
            api.SendEvent("brick", new SetMaterialData { ObjectGuid = "wall", EntityIDsPerRenderer = new[] { new CompressedIntArray(new[] { 1, 2 }) } });
            // The assignment is the most recent stored event, read with the from-end index.
            Assert.Equal("p1/material/brick/object/wall/set", FakeEventService.Read(events.Store[^1]).Key);
            Assert.True(HeadlessPlayer.RunUntil(() => datas["brick"].MetaData.Material != null, 500, 10));
            Assert.Equal("Brick", datas["brick"].MetaData.Material.name);
        }
        finally { UnityEngine.Object.DestroyImmediate(coroutines.gameObject); }
    }

    [Fact]
    public async Task AGltfMaterialImportsAndExportsItsSpecularGlossiness()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(directory, "brick.gltf"), Gltf);
        var metaData = new MaterialMetaData { Name = "Library brick", GUID = "brick", Path = "brick.gltf" };

        // The material takes its name from the metadata, "Library brick", not from the glTF's own
        // "Brick".
        await metaData.ImportMaterialAsync(directory);
        Assert.Equal("Library brick", metaData.Material.name);
        Assert.True(MaterialExportImport.IsSupportedShader(metaData.Material.shader.name));

        Assert.True(new LorsaniaMaterialExport().ConvertMaterial(metaData.Material, out var exported, null, null));
        var specularGlossiness = exported.extensions.KHR_materials_pbrSpecularGlossiness;
        // Diffuse values are rounded to three decimals before comparing, while the specular and
        // glossiness values are compared exactly.
        Assert.Equal(new[] { 0.2, 0.4, 0.6, 1 }, specularGlossiness.diffuseFactor.Select(f => Math.Round(f, 3)));
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, specularGlossiness.specularFactor);
        Assert.Equal(0.3f, specularGlossiness.glossinessFactor);
    }
}
