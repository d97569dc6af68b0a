using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads the region list and the region's hosts from the config host at the start of a session.
/// The config host is a setting (the ConfigApi.Url pref), so it can point at any machine.
/// </summary>
public class ConfigApi : IConfigApi
{
    public const string RegionsFile = "regions.json";
    public const string HostsFile = "hosts.json";

    public static readonly LocalPrefs.String Url = LocalPrefs.String.Get("ConfigApi.Url", string.Empty);

    public readonly Regions Regions;
    public readonly IGlobalCoroutineRunner Coroutines;

    public event Action OnLoadRegionAuthsFailed = delegate { };
    public event Action OnLoadHostsFailed = delegate { };

    public ConfigApi(Regions regions, IGlobalCoroutineRunner coroutines)
    {
        Regions = regions;
        Coroutines = coroutines;
    }

    public string GetFileURL(string fileName) => Url.Value.TrimEnd('/') + "/" + fileName;

    /// <summary>
    /// The list sets the regions (the saved or first one is chosen), then that region's hosts load.
    /// </summary>
    public void StartLoadRegionAuths() => Coroutines.StartCoroutine(Load<RegionAuth[]>(RegionsFile, regionAuths =>
    {
        Regions.SetRegions(regionAuths);
        StartLoadHosts();
    }, () => OnLoadRegionAuthsFailed?.Invoke()));

    public void StartLoadHosts() => Coroutines.StartCoroutine(Load<LorsaniaHosts>(HostsFile, LorsaniaCloud.SetHosts, () => OnLoadHostsFailed?.Invoke()));

    public bool SetRegion(int regionIndex)
    {
        if (!Regions.SetRegion(regionIndex)) return false;
        StartLoadHosts();
        return true;
    }

    /// <summary>
    /// The config files are read as the config host serves them: no scheme is applied here.
    /// </summary>
    public T DecryptResponse<T>(UnityWebRequest request) => JsonConvert.DeserializeObject<T>(request.downloadHandler.text);

    private IEnumerator Load<T>(string fileName, Action<T> onLoaded, Action onFailed)
    {
        using var request = UnityWebRequest.Get(GetFileURL(fileName));
        yield return request.SendWebRequest();

        T value = default;
        bool loaded = request.result == UnityWebRequest.Result.Success;
        if (loaded)
        {
            try { value = DecryptResponse<T>(request); }
            catch (Exception exception) { Debug.LogException(exception); loaded = false; }
        }

        if (loaded && value != null) onLoaded(value);
        else
        {
            Debug.LogWarning($"Could not load {fileName}: {request.error}");
            onFailed();
        }
    }
}
