/*
 * Checks two pieces of startup configuration. LorsaniaCloud.SetHosts fills every API's URLs from
 * host records of a URL and a key, then raises OnHostsSet. Regions picks a region from a list and
 * stores the pick in LocalPrefs under Regions.RegionName. Both act on shared static state, so the
 * handler is detached in a finally and the saved region is cleared before use.
 */
using System;
using Xunit;

/// <summary>LorsaniaCloud.SetHosts builds every API URL with its key; Regions keep the chosen region in LocalPrefs.</summary>
public class CloudHostsTests
{
    /// <summary>
    /// Every host points at the same local server under its own path, with a key made from that
    /// path minus its trailing slash: "api/" gives "api-key". Each asserted URL therefore shows
    /// which host fed it.
    /// </summary>
    static LorsaniaHost Host(string path) => new LorsaniaHost { Url = "http://127.0.0.1:5000/" + path, Key = path.TrimEnd('/') + "-key" };

    [Fact]
    public void SetHostsBuildsEveryApiWithItsKeyAndRaisesOnHostsSet()
    {
        int raised = 0;
        Action onSet = () => raised++;
        // Removed in finally so that a failing SetHosts does not leave the handler on the static
        // event for later tests.
        LorsaniaCloud.OnHostsSet += onSet;
        try
        {
            LorsaniaCloud.SetHosts(new LorsaniaHosts
            {
                Consumption = Host("consumption/"), ConvertStart = Host("convert/"), Rhino = Host("rhino/"), ArPublish = Host("arpublish/"),
                Programme = Host("programme/"), Tenants = Host("api/"), Materials = Host("materials/"), Resources = Host("resources/"),
                CloudFiles = Host("files/"), Sensgrid = Host("sensgrid/"),
                GisAuthConfigs = new[] { new GisAuthConfig { Domain = "ArcGIS.com", ClientID = "server-id" }, new GisAuthConfig { Domain = "", ClientID = "dropped" } },
                GisApiKey = "gis-key",
            });
        }
        finally { LorsaniaCloud.OnHostsSet -= onSet; }

        Assert.Equal(1, raised);
        // Each URL is the host URL plus its route, with the key as the code query parameter and
        // any further parameters after an ampersand.
        Assert.Equal("http://127.0.0.1:5000/api/tenants/7/events?code=api-key", LorsaniaCloud.EventsAPI.AddEvents(7));
        Assert.Equal("http://127.0.0.1:5000/api/tenants?code=api-key", LorsaniaCloud.TenantsAPI.Tenants);
        Assert.Equal("http://127.0.0.1:5000/consumption/TwoLeggedApi?code=consumption-key", LorsaniaCloud.ConsumptionAPI.TwoLeggedApi);
        Assert.Equal("http://127.0.0.1:5000/convert/ConvertSvfToGlb?code=convert-key", LorsaniaCloud.ConvertAPI.ConvertSvfToGlb);
        Assert.Equal("http://127.0.0.1:5000/rhino/generators/tool/definition?code=rhino-key", string.Format(LorsaniaCloud.RhinoAPI.GeneratorDefinitions, "tool"));
        Assert.Equal("http://127.0.0.1:5000/programme/convert?code=programme-key", LorsaniaCloud.ProgrammeAPI.Convert);
        Assert.Equal("http://127.0.0.1:5000/materials/vb_get_file?code=materials-key&filePath=a.json", LorsaniaCloud.MaterialsAPI.GetFileDownloadURL("a.json"));
        Assert.Equal("http://127.0.0.1:5000/files/tenants/7/projects/p/readtoken?code=files-key&blobPath=b", LorsaniaCloud.CloudFilesAPI.BlobReadTokenUrl(7, "p", "b"));
        Assert.Equal("sensgrid-key", LorsaniaCloud.SensGridAPI.TokenScope);
        Assert.Equal("gis-key", LorsaniaCloud.GisApiKey);
        // The server's entry replaces the built-in one of the same domain; one without a domain is dropped.
        Assert.Equal(GisAuth.Defaults.Length, LorsaniaCloud.GisAuthConfigs.Length);
        Assert.Contains(LorsaniaCloud.GisAuthConfigs, c => c.ClientID == "server-id");
        Assert.DoesNotContain(LorsaniaCloud.GisAuthConfigs, c => c.ClientID == "dropped");
    }

    [Fact]
    public void RegionsChooseTheSavedRegionElseTheFirstAndKeepTheChoice()
    {
        // Every field is derived from the name, so the two regions differ only by it.
        static RegionAuth Region(string name) => new RegionAuth { Name = name, DisplayName = name.ToUpper(), TenantDetails = new TenantDetails(name, name, name + "-tid", name + "-client", name + "b2c", "signin") };
        var regions = new Regions();
        // Clears any choice saved by an earlier run, so the first list falls back to its first
        // entry.
        regions.RegionName.Value = "";

        Assert.True(regions.SetRegions(new[] { Region("au"), Region("eu") }));
        Assert.Equal("au", regions.Auth.Name);
        // SetRegions also sets Tenants.Current to the chosen region's tenant.
        Assert.Equal("au", Tenants.Current.Name);

        // Takes an index into the list: 1 is eu, and the pick is written to LocalPrefs.
        Assert.True(regions.SetRegion(1));
        Assert.Equal("eu", LocalPrefs.String.Get("Regions.RegionName").Value);

        // A later session with the same list picks the saved region.
        var next = new Regions();
        next.SetRegions(new[] { Region("au"), Region("eu") });
        Assert.Equal("eu", next.Auth.Name);
        Assert.Equal(new[] { "AU", "EU" }, next.DisplayNames);
        // Index 5 is past the end of the two-entry list and is refused with false.
        Assert.False(next.SetRegion(5));
    }
}
