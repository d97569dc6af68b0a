using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Looks up addresses with the world geocoding service of the map provider, signed with the GIS
/// API key; each candidate carries its WGS84 location and extent.
/// </summary>
public class Geocoding
{
    public const string FindAddressCandidatesUrl = "https://geocode-api.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates";

    public class AddressCandidateResponse
    {
        public Address[] candidates;
    }

    public class Address
    {
        public string address;
        public Location location;
        public Extent extent;
    }

    public class Location
    {
        public double x;
        public double y;

        [JsonIgnore] public double Latitude => y;
        [JsonIgnore] public double Longitude => x;
    }

    public class Extent
    {
        public double xmin;
        public double ymin;
        public double xmax;
        public double ymax;

        /// <summary>The larger of the extent's width and height, in degrees.</summary>
        [JsonIgnore] public double MaxDimension => Math.Max(xmax - xmin, ymax - ymin);
    }

    /// <summary>
    /// Null when the request or its reading fails.
    /// </summary>
    public async Task<AddressCandidateResponse> RequestAddressCandidatesAsync(string address)
    {
        var uri = $"{FindAddressCandidatesUrl}?f=json&outSR=4326&SingleLine={UnityWebRequest.EscapeURL(address)}&token={UnityWebRequest.EscapeURL(LorsaniaCloud.GisApiKey ?? string.Empty)}";
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            await webRequest.SendWebRequest().GetAwaiter();
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"{nameof(Geocoding)} - {webRequest.result}: {webRequest.responseCode}: {webRequest.error}");
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<AddressCandidateResponse>(webRequest.downloadHandler.text);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return null;
            }
        }
    }
}
