/*
 * Builds the layer data for a 3D tiles source whose URL is fetched from a web API once
 * authentication starts. The constructor subscribes to AuthTokens.OnStarted, and each start event
 * runs GetKey. GetKey waits for the main token, posts the asset request and, on success, sets
 * Layer from the returned URL. Layer stays null until a request succeeds, and Dispose removes the
 * subscription.
 */
using System;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class Google3dTilesLayer : IDisposable
{
    /// <summary>
    /// Serialized with Newtonsoft, so the field name assetId becomes the JSON key.
    /// </summary>
    [System.Serializable]
    public class GetKeyRequest
    {
        public int assetId;
    }

    /// <summary>
    /// Read with JsonUtility, which maps public fields by name, so these fields must match the
    /// response keys. Only options.url is used.
    /// </summary>
    [System.Serializable]
    public class GetKeyResponse
    {
        public string type;
        public string externalType;
        public GetKeyOptions options;
        public GetKeyAttribution[] attributions;
    }

    [System.Serializable]
    public class GetKeyOptions
    {
        public string url;
    }

    [System.Serializable]
    public class GetKeyAttribution
    {
        public string html;
        public bool collapsible;
    }

    private const int cesiumIon3DTilesAssetId = 2275207;
    /// <summary>
    /// Static, so the most recently fetched URL is shared by all instances.
    /// </summary>
    private static string _source;

    public ArcGISLayerInstanceData Layer { get; private set; }
    public readonly IAuthTokens AuthTokens;
    public readonly IMainToken MainToken;

    public Google3dTilesLayer(IAuthTokens authTokens, IMainToken mainToken)
    {
        AuthTokens = authTokens;
        MainToken = mainToken;
        AuthTokens.OnStarted += OnStarted;
    }

    public void Dispose()
    {
        AuthTokens.OnStarted -= OnStarted;
    }

    private void OnStarted()
    {
        GetKey();
    }

    private async void GetKey()
    {
        // Polls every 200 milliseconds because the request needs the token's bearer header.
        while (!MainToken.IsAuthenticated())
        {
            await Task.Delay(200);
        }

        var url = LorsaniaCloud.ConsumptionAPI.GetCesiumIonAsset;

        var json = JsonConvert.SerializeObject(new GetKeyRequest()
        {
            assetId = cesiumIon3DTilesAssetId
        });

        using var request = UnityWebRequest.Post(url, json, "application/json");
        MainToken.Authenticate(request, "Bearer {0}");
        await request.SendWebRequest();

        // On failure the error and response body are logged, and Layer keeps its previous value.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"{nameof(Google3dTilesLayer)}.{nameof(GetKey)} {request.result}: {request.error}: {request.downloadHandler.text}");
            return;
        }

        try
        {
            _source = JsonUtility.FromJson<GetKeyResponse>(request.downloadHandler.text)?.options?.url;
            // A missing options object or URL leaves Layer unchanged.
            if (string.IsNullOrEmpty(_source))
            {
                return;
            }

            Layer = new ArcGISLayerInstanceData
            {
                Type = LayerTypes.ArcGISGenericLayer,
                Name = "Google3dTiles",
                Source = _source,
                Opacity = 1,
                IsVisible = true,
            };
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
