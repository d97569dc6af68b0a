/*
 * Wraps three authenticated JSON POST calls to cloud endpoints: reverse geolocation of a point to
 * a region, a paged search for coordinate reference systems in a region, and transforming a point
 * between systems. Each method is a coroutine that serializes a small request class, authenticates
 * with the injected token, waits for the response, then deserializes it. Failures and empty
 * results end the coroutine early through the optional error callback, and the success callback is
 * not called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

public class CRSApi : ICRSApi
{
    /// <summary>
    /// Used to authenticate every outgoing request.
    /// </summary>
    readonly IMainToken MainToken;

    public CRSApi(IMainToken mainToken)
    {
        MainToken = mainToken;
    }

    /// <summary>
    /// Json.NET serializes these field names as they are, so they form the JSON body the region
    /// endpoint receives.
    /// </summary>
    [Serializable]
    public class GetRegionRequest
    {
        public double latitude;
        public double longitude;
        public string placeTypes;
    }

    public IEnumerator GetRegion(
        double latitude,
        double longitude,
        string placeTypes,
        Action<ReverseGeolocationResult> onRegionsFound,
        Action<string> onError = null)
    {
        var getRegionUrl = LorsaniaCloud.ConsumptionAPI.MapTilerGetRegion;
        var jsonPayload = JsonConvert.SerializeObject(new GetRegionRequest
        {
            latitude = latitude,
            longitude = longitude,
            placeTypes = placeTypes
        });

        // The using block disposes the request when the coroutine finishes, including the early
        // exits through yield break.
        using (var request = UnityWebRequest.Post(getRegionUrl, jsonPayload, "application/json"))
        {
            // Authenticated before sending so that whatever the token adds is part of the outgoing
            // request.
            MainToken.Authenticate(request);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(request.error);
                yield break;
            }

            var result = JsonConvert.DeserializeObject<ReverseGeolocationResult>(request.downloadHandler.text);
            var regionFeature = result?.features?.FirstOrDefault();

            // Only the first feature is checked, so a response whose first feature has no text is
            // an error even if later features exist.
            if (regionFeature == null || string.IsNullOrWhiteSpace(regionFeature.text))
            {
                onError?.Invoke("No region or country found in geocode.");
                yield break;
            }

            // The queried coordinates are copied onto the result so the callback receives them
            // together with the features.
            result.latitude = latitude;
            result.longitude = longitude;
            onRegionsFound?.Invoke(result);
        }
    }

    /// <summary>
    /// Serialized as the search body, so a null crsKind is sent as a JSON null.
    /// </summary>
    [Serializable]
    public class GetCRSInRegionRequest
    {
        public string region;
        public string crsKind;
        public int limit;
        public int offset;
    }

    /// <summary>
    /// Searches for Coordinate Reference Systems (CRS) within a specified MapTiler region,
    /// applies optional filters and invokes a callback with the results.
    /// </summary>
    /// <param name="region">The MapTiler region ID (e.g., "new_zealand").</param>
    /// <param name="crsKind">Optional CRS kind filter, e.g., "projected", "geographic", or null for all.</param>
    /// <param name="offset">The result offset for pagination.</param>
    /// <param name="limit">The number of CRS entries to return per request.</param>
    /// <param name="onComplete">Callback invoked with the CoordinateSearchResult and a flag indicating if more results are available.</param>
    /// <param name="onError">Callback invoked with an error message if the request fails or parsing fails.</param>
    public IEnumerator SearchCRSInRegion(
        string region,
        string crsKind,
        int offset,
        int limit,
        Action<CoordinateSearchResult, bool> onComplete,
        Action<string> onError = null)
    {
        var getCRSInRegionURL = LorsaniaCloud.ConsumptionAPI.MapTilerGetCRSInRegion;
        var jsonPayload = JsonConvert.SerializeObject(new GetCRSInRegionRequest
        {
            region = region,
            crsKind = crsKind,
            limit = limit,
            offset = offset
        });

        using (var request = UnityWebRequest.Post(getCRSInRegionURL, jsonPayload, "application/json"))
        {
            MainToken.Authenticate(request);

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke("Search failed: " + request.error);
                yield break;
            }

            var result = JsonConvert.DeserializeObject<CoordinateSearchResult>(request.downloadHandler.text);

            // A body that deserializes to null is an error, but an object with an empty results
            // list still reaches onComplete.
            if (result == null)
            {
                onError?.Invoke("No CRS results found.");
                yield break;
            }

            // More pages are reported only when this page is full and the total goes past it. With
            // limit 20 and offset 40, a full page and a total of 75 give 60 < 75, so true. A total
            // of 60 gives false.
            bool morePages = result.results != null && result.results.Count == limit && offset + limit < result.total;

            onComplete?.Invoke(result, morePages);
        }
    }
    /// <summary>
    /// The source system is sent as a string, while the target is an integer code.
    /// </summary>
    [Serializable]
    public class GetOffsetRequest
    {
        public double latitude;
        public double longitude;
        public string sourceCrs;
        public int targetCrs;
    }
    public IEnumerator GetOffsetCoordinates(
        double lat,
        double lon,
        string sourceSrs,
        int targetCrs,
        Action<TransformResult> onTransformResult,
        Action<string> onError = null)
    {
        var getOffsetURL = LorsaniaCloud.ConsumptionAPI.MapTilerGetOffset;
        var jsonPayload = JsonConvert.SerializeObject(new GetOffsetRequest
        {
            latitude = lat,
            longitude = lon,
            sourceCrs = sourceSrs,
            targetCrs = targetCrs
        });

        using (var request = UnityWebRequest.Post(getOffsetURL, jsonPayload, "application/json"))
        {
            MainToken.Authenticate(request);

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                // Any transport or HTTP failure gets the same CRS-code message prefix.
                onError?.Invoke("Transform failed: CRS Code not found, " + request.error);
                yield break;
            }

            var result = JsonConvert.DeserializeObject<TransformResult>(request.downloadHandler.text);

            // Missing or empty results are reported as an error rather than passed on.
            if (result == null || result.results.IsNullOrEmpty())
            {
                onError?.Invoke("No transformation results found.");
                yield break;
            }
 
            onTransformResult?.Invoke(result);
        }
    }
}
