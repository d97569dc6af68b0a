using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Finds coordinate reference systems for a point. The look-up popup lists the projected systems
/// of the point's country, paged in through ICRSApi and narrowed by the typed query; a picked or
/// typed code becomes the point's grid offset in that system.
/// </summary>
public class CRSLookupController : ICRSLookupController
{
    public readonly ICRSApi CRSApi;
    public readonly ICoroutineRunner Coroutines;

    /// <summary>
    /// Latitude and longitude are WGS84 degrees.
    /// </summary>
    private const string SourceCrs = "EPSG:4326";
    private const string DefaultAuthority = "EPSG";
    private const string RegionPlaceTypes = "country";
    private const string CrsKind = "projected";
    private const int PageSize = 100;

    /// <summary>
    /// A code is a number with an optional authority, e.g. "2193", "EPSG:2193" or "epsg : 2193".
    /// </summary>
    private static readonly Regex CodePattern = new Regex(@"^(?:(?<authority>[A-Za-z]+)\s*:\s*)?(?<number>\d+)$");

    private ICRSLookup _lookup;
    private readonly List<CRSItemData> _regionItems = new List<CRSItemData>();

    /// <summary>
    /// The project menu binds no coroutine runner of its own, so the look-up runs on the global one.
    /// </summary>
    public CRSLookupController(ICRSApi crsApi, IGlobalCoroutineRunner coroutines)
    {
        CRSApi = crsApi;
        Coroutines = coroutines;
    }

    public void ActivateLookup(double latitude, double longitude, Action<CRSData> onCRSSelected, string defaultQuery = null)
    {
        _lookup?.Hide();
        _regionItems.Clear();

        var lookup = _lookup = IPopupFactory<ICRSLookup>.Create();
        string query = defaultQuery;
        void OnItemSelected(CRSItemData item) => GetOffsetFromCode(item.Code, latitude, longitude, data =>
        {
            lookup.Hide();
            onCRSSelected?.Invoke(data);
        }, lookup.SetResultsMessage);

        lookup.InitiateView(newQuery =>
        {
            query = newQuery;
            ShowItems(lookup, query, OnItemSelected);
        }, defaultQuery);
        lookup.SetResultsMessage("Searching...");

        Coroutines.StartCoroutine(CRSApi.GetRegion(latitude, longitude, RegionPlaceTypes, result =>
        {
            // "New Zealand" is searched as the region "new_zealand".
            var region = result.features[0].text.Trim().ToLowerInvariant().Replace(' ', '_');
            SearchRegion(lookup, region, 0, () => ShowItems(lookup, query, OnItemSelected));
        }, lookup.SetResultsMessage));
    }

    /// <summary>
    /// Fetches the region's systems page by page; each page is shown as it arrives. A newer
    /// look-up stops the paging of an older one.
    /// </summary>
    private void SearchRegion(ICRSLookup lookup, string region, int offset, Action onPage)
    {
        Coroutines.StartCoroutine(CRSApi.SearchCRSInRegion(region, CrsKind, offset, PageSize, (result, morePages) =>
        {
            if (_lookup != lookup)
                return;

            foreach (var system in result.results ?? new List<CoordinateSearchResult.CoordinateSystem>())
            {
                _regionItems.Add(new CRSItemData { Code = $"{system.id.authority}:{system.id.code}", Name = system.name });
            }

            onPage();
            if (morePages)
            {
                SearchRegion(lookup, region, offset + PageSize, onPage);
            }
        }, lookup.SetResultsMessage));
    }

    /// <summary>
    /// Lists the region's systems whose code or name holds the query (any case); an empty query
    /// lists them all.
    /// </summary>
    private void ShowItems(ICRSLookup lookup, string query, Action<CRSItemData> onItemSelected)
    {
        query = query?.Trim() ?? string.Empty;
        var items = _regionItems.FindAll(item => query.Length == 0 ||
            item.Code.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            (item.Name ?? string.Empty).Contains(query, StringComparison.OrdinalIgnoreCase));

        lookup.SetItems(items, onItemSelected);
        lookup.SetResultsMessage(items.Count == 0 ? "No coordinate systems found." : $"{items.Count} of {_regionItems.Count} coordinate systems");
    }

    public void GetOffsetFromCode(string code, double latitude, double longitude, Action<CRSData> onCRSFound, Action<string> onError = null)
    {
        var sanitized = GetSanitizedInput(code);
        if (string.IsNullOrEmpty(sanitized))
        {
            onError?.Invoke("No CRS code found.");
            return;
        }

        int targetCrs = int.Parse(sanitized.Substring(sanitized.IndexOf(':') + 1));
        Coroutines.StartCoroutine(CRSApi.GetOffsetCoordinates(latitude, longitude, SourceCrs, targetCrs, result =>
        {
            // The point's easting, northing and height in the target system are its grid offset.
            var point = result.results[0];
            onCRSFound?.Invoke(new CRSData { Code = sanitized, GridOffsetX = point.x, GridOffsetY = point.y, GridOffsetZ = point.z });
        }, onError));
    }

    /// <summary>
    /// Gives the code as "AUTHORITY:number" (EPSG when none is given), or an empty string when
    /// the input is not a code.
    /// </summary>
    public string GetSanitizedInput(string input)
    {
        var match = CodePattern.Match(input?.Trim() ?? string.Empty);
        if (!match.Success)
            return string.Empty;

        var authority = match.Groups["authority"].Success ? match.Groups["authority"].Value.ToUpperInvariant() : DefaultAuthority;
        return $"{authority}:{int.Parse(match.Groups["number"].Value)}";
    }
}
