using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Deets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Xunit;

/// <summary>
/// The CRS look-up: CRSLookupController finds the projected systems of the point's country through
/// ICRSApi, lists them in the CRSLookupView popup narrowed by the typed query, and turns a picked or
/// typed code into the point's grid offset.
/// </summary>
public class CRSLookupTests
{
    /// <summary>Answers as the CRS endpoints do: one country, two pages of one system each, one point.</summary>
    class CrsEndpoints : ICRSApi
    {
        /// <summary>
        /// Each entry is one request, in the order made, e.g. "search new_zealand projected 100".
        /// Tests compare the whole list, so an extra or reordered request fails them.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Ignores the coordinates and always reports one feature named New Zealand. The recorded
        /// placeTypes shows which kind of place was asked for.
        /// </summary>
        public IEnumerator GetRegion(double latitude, double longitude, string placeTypes, Action<ReverseGeolocationResult> onRegionsFound, Action<string> onError = null)
        {
            Calls.Add($"region {placeTypes}");
            onRegionsFound(new ReverseGeolocationResult { features = new() { new() { text = "New Zealand" } } });
            yield break;
        }

        /// <summary>
        /// Pages are told apart only by offset: 0 gives EPSG:2193 and any other offset gives
        /// EPSG:27200. total is always 2, and the flag passed to onComplete is true only for offset
        /// 0. The second test expects exactly one follow-up request, at offset 100, and none after
        /// it.
        /// </summary>
        public IEnumerator SearchCRSInRegion(string region, string crsKind, int offset, int limit, Action<CoordinateSearchResult, bool> onComplete, Action<string> onError = null)
        {
            Calls.Add($"search {region} {crsKind} {offset}");
            var system = offset == 0
                ? new CoordinateSearchResult.CoordinateSystem { id = new() { authority = "EPSG", code = 2193 }, name = "NZGD2000 / New Zealand Transverse Mercator 2000" }
                : new CoordinateSearchResult.CoordinateSystem { id = new() { authority = "EPSG", code = 27200 }, name = "NZGD49 / New Zealand Map Grid" };
            onComplete(new CoordinateSearchResult { results = new() { system }, total = 2 }, offset == 0);
            yield break;
        }

        /// <summary>
        /// Returns one fixed point whatever the inputs. The recorded source SRS and numeric target
        /// show which code reached the endpoint.
        /// </summary>
        public IEnumerator GetOffsetCoordinates(double lat, double lon, string sourceSrs, int targetCrs, Action<TransformResult> onTransformResult, Action<string> onError = null)
        {
            Calls.Add($"offset {sourceSrs} {targetCrs}");
            onTransformResult(new TransformResult { results = new() { new() { x = 1748735.5, y = 5427916.5, z = 12 } } });
            yield break;
        }
    }

    [Fact]
    public void ACodeBecomesThePointsGridOffsetAndTextThatIsNoCodeIsRefused()
    {
        // The assertions below are read straight after the controller calls, with no frames run
        // between them.
        HeadlessPlayer.Init();
        var runner = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        var api = new CrsEndpoints();
        var controller = new CRSLookupController(api, runner);
        CRSData found = default;
        string error = null;

        // A lower-case authority with spaces around both parts and the colon. The expected Code
        // "EPSG:2193" and the call "offset EPSG:4326 2193" show that it is trimmed and
        // upper-cased, then sent as the number 2193 with EPSG:4326 as the source.
        controller.GetOffsetFromCode(" epsg : 2193 ", -36.85, 174.76, data => found = data, e => error = e);
        // Placeholder text holding no code. The calls list stays at one entry and onError receives
        // "No CRS code found.".
        controller.GetOffsetFromCode("< User Defined >", -36.85, 174.76, data => found = data, e => error = e);

        Assert.Equal("EPSG:2193", found.Code);
        Assert.Equal((1748735.5, 5427916.5, 12.0), (found.GridOffsetX, found.GridOffsetY, found.GridOffsetZ));
        Assert.Equal(new[] { "offset EPSG:4326 2193" }, api.Calls);
        Assert.Equal("No CRS code found.", error);
        // A bare number is read as an EPSG code.
        Assert.Equal("EPSG:2193", controller.GetSanitizedInput("2193"));
        UnityEngine.Object.DestroyImmediate(runner.gameObject);
    }

    [Fact]
    public void TheLookupListsTheCountrysSystemsNarrowedByTheQueryAndAPickGivesItsOffset()
    {
        HeadlessPlayer.Init();
        var root = new GameObject("Popups");
        var runner = root.AddComponent<CoroutineRunner>();
        var factory = root.AddComponent<CRSLookupViewFactory>();
        // The popup prefab as the scene holds it: its content and its item button set.
        var prefab = PrefabAsset.Create("CRSLookup", typeof(RectTransform)).AddComponent<CRSLookupView>();
        var content = prefab.gameObject.AddComponent<PopupContent>();
        Serialized.Set(content, "Transform", prefab.transform);
        Serialized.Set(prefab, "PopupContent", content);
        var item = PrefabAsset.Create("Item", typeof(RectTransform)).AddComponent<LabelledButton>();
        Serialized.Set(item, "Label", item.gameObject.AddComponent<TextMeshProUGUI>());
        Serialized.Set(item, "Button", item.gameObject.AddComponent<Button>());
        Serialized.Set(prefab, "ItemTemplate", item);
        // The factory instantiates popups from this prefab, so every serialized reference the view
        // reads must be set before ActivateLookup.
        Serialized.Set(factory, "Prefab", prefab);
        var api = new CrsEndpoints();
        CRSData picked = default;

        new CRSLookupController(api, runner).ActivateLookup(-36.85, 174.76, data => picked = data);
        // Run after each step, before the hierarchy is read again.
        HeadlessPlayer.FlushDestroy();
        // Excludes the prefab itself. Single then fails if the popup was not opened, or was opened
        // twice.
        var view = root.GetComponentsInChildren<CRSLookupView>().Single(v => v != factory.Prefab);
        // Reads the item labels on every call, so it reflects the filter typed after it is
        // defined.
        string[] Listed() => view.ItemsRoot.GetComponentsInChildren<LabelledButton>().Select(b => b.Text).ToArray();

        // One country lookup, then the country name lower-cased with its space turned into an
        // underscore, paged at 0 and then 100. There is no third page because only the first page
        // is marked as having more.
        Assert.Equal(new[] { "region country", "search new_zealand projected 0", "search new_zealand projected 100" }, api.Calls);
        Assert.Equal(2, Listed().Length);
        // "map grid" matches only the EPSG:27200 name, whose text reads "Map Grid", so the match
        // ignores case.
        view.SearchField.text = "map grid";
        HeadlessPlayer.FlushDestroy();
        Assert.Equal(new[] { "EPSG:27200 NZGD49 / New Zealand Map Grid" }, Listed());
        // Counts the items shown against the fetched total: 1 shown of 2 fetched.
        Assert.Equal("1 of 2 coordinate systems", view.ResultsMessage.text);

        // Clicking the only item left picks EPSG:27200. The pick closes the popup, and Unity's
        // overloaded equality then makes the destroyed view compare equal to null.
        view.ItemsRoot.GetComponentInChildren<LabelledButton>().Click();
        HeadlessPlayer.FlushDestroy();

        Assert.Equal("EPSG:27200", picked.Code);
        Assert.True(view == null);
        UnityEngine.Object.DestroyImmediate(root);
    }
}
