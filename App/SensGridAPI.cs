/*
 * Client for the lab web API. URLs are built from format templates holding tenant, project and
 * instrument ids. Every GET and POST first waits until the scoped token exists, then runs through
 * the shared task queue, and the JSON reply is read with SensGrid.Converter.Settings. On failure
 * the error is logged and default is returned instead of throwing. Icons and glTF models are
 * cached per URL as tasks, so repeated requests share one download. The token scope is registered
 * in the constructor and unregistered in Dispose.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using GLTFast;



public class SensGridAPI : IDisposable, ISensGridAPI
{
	public static string TokenScope => LorsaniaCloud.SensGridAPI.TokenScope;
	public static string Origin => LorsaniaCloud.SensGridAPI.Url;
	public static string Projects => Origin + "/lab/api/projects";
	public static string Icons => Origin + "/lab/api/Instru/icons";
	public static string ProjectImages => Origin + "/lab/api/projects/projectImage/{0}/{1}";
	public static string ProjectInstruColumns => Origin + "/lab/api/instru/prjcolumns/{0}/{1}";
	public static string ProjectInstruIcons => Origin + "/lab/api/Instru/iconsTntPrj/tenant/{0}/{1}";
	public static string ProjectInstruTypes => Origin + "/lab/api/PrjInstru/types/tenant/{0}/{1}";
	public static string ProjectInstruments => Origin + "/lab/api/dx/prjinstru/{0}/{1}";
	public static string ProjectAlertResponses => Origin + "/lab/api/dx/prjAlert/{0}/{1}";
	public static string ProjectAlertTypes => Origin + "/lab/api/prjAlertTypes/{0}/{1}";
	public static string ProjectSignalRAlertConnection => Origin + "/v2/signalr/alerts/lab/{0}/{1}";
	public static string ProjectAlarmTypes => Origin + "/lab/api/alarmlevelset/{0}/{1}";
	/// <summary>
	/// Ends in "?" so PostForInstrument can append query parameters directly.
	/// </summary>
	public static string ProjectInstrumentData => Origin + "/lab/api/instrudata/{0}/{1}/{2}?";

	public const string LastNumRecord = "lastNumRecord={0}";  
	public const string LastNumHours = "lastNumHours={0}";

	private const string ApplicationJson = "application/json";
	private const string EmptyJsonObject = "{}";

	public readonly IMainToken MainToken;

	/// <summary>
	/// All Get and Post calls pass through this queue.
	/// </summary>
	private readonly TaskQueue queue = new TaskQueue(5);

	public SensGridAPI(IMainToken mainToken)
	{
		MainToken = mainToken;
		MainToken.RegisterScopedToken(TokenScope);
	}
	
	public void Dispose()
	{
		MainToken.UnregisterScopedToken(TokenScope);
	}

	public bool TryGetAPIToken(out string token) => MainToken.TryGetToken(TokenScope, out token);

	/// <summary>
	/// The template is used as the URI as-is, with no ids filled in.
	/// </summary>
	public async Task<T> GetGlobal<T>(string id, string template)
	{
		await WaitForScopedToken();
		return await queue.Enqueue(() => Get<T>(id, template));
	}

	public async Task<T> GetForProject<T>(string id, string template, SensGrid.Project project)
	{
		await WaitForScopedToken();
		// E.g. TenantId 7 and PrjId 12 with ProjectInstruments give Origin +
		// "/lab/api/dx/prjinstru/7/12".
		string uri = string.Format(template, project.TenantId, project.PrjId);
		return await queue.Enqueue(() => Get<T>(id, uri));
	}

	public async Task<T> PostForInstrument<T>(string id, string template, SensGrid.Instrument instrument, object data, int? lastNumRecord, int? lastNumHours)
	{
		await WaitForScopedToken();
		string uri = string.Format(template, instrument.TenantId, instrument.PrjId, instrument.PrjInstruId);
		
		// lastNumRecord wins when both are given; when both are null nothing is appended and the
		// URI ends at "?".
		if (lastNumRecord != null)
		{
			uri += string.Format(LastNumRecord, lastNumRecord.Value);
		}
		else if (lastNumHours != null)
		{
			uri += string.Format(LastNumHours, lastNumHours.Value);
		}
		
		return await queue.Enqueue(() => Post<T>(id, uri, data));
	}

	public async Task<T> PostForInstrument<T>(string id, string template, SensGrid.Instrument instrument, object data, DateTime startDateUTC, DateTime endDateUTC)
	{
		await WaitForScopedToken();
		string uri = string.Format(template, instrument.TenantId, instrument.PrjId, instrument.PrjInstruId);
		
		// Round-trip "o" format contains ':' and may contain '+', so it is escaped for the query
		// string.
		var startDateString = UnityWebRequest.EscapeURL(startDateUTC.ToString("o"));
		var endDateString = UnityWebRequest.EscapeURL(endDateUTC.ToString("o"));
		
		// Both count parameters are sent as -1 together with the date range.
		uri = $"{uri}startDate={startDateString}&endDate={endDateString}&lastNumRecord=-1&lastNumHours=-1";
		
		return await queue.Enqueue(() => Post<T>(id, uri, data));
	}

	/// <summary>
	/// Re-checks on each continuation with no timeout, so callers stay pending until the scope's
	/// token is present.
	/// </summary>
	async Task WaitForScopedToken()
	{
		while (!MainToken.HasScopedToken(TokenScope))
		{
			await Task.Yield();
		}
	}

	async Task<T> Get<T>(string id, string uri)
	{
		using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
		{
			AddHeaders(webRequest);
			await webRequest.SendWebRequest().GetAwaiter();
			
			if (webRequest.result == UnityWebRequest.Result.Success)
			{
				try
				{
					// A parse error is caught and logged, and the method falls through to return
					// default.
					return JsonConvert.DeserializeObject<T>(webRequest.downloadHandler?.text, SensGrid.Converter.Settings);
				}
				catch (Exception exception)
				{
					Debug.LogError($"{id} JsonConvert.DeserializeObject<{typeof(T)}> failed for: {webRequest.downloadHandler.text}");
					Debug.LogException(exception);
					
				}
			}
			else
			{
				Debug.LogError($"{id} - {webRequest.result}: {webRequest.responseCode}: {webRequest.error} {webRequest.downloadHandler?.text}");
			}
		}
		// Reached on request or parse failure, which gives null for reference types.
		return default;
	}

	async Task<T> Post<T>(string id, string uri, object data)
	{
		// A null payload is sent as an empty JSON object rather than an empty body.
		var dataString = data == null ? EmptyJsonObject : JsonConvert.SerializeObject(data);
		using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, dataString, ApplicationJson))
		{
			AddHeaders(webRequest);

			await webRequest.SendWebRequest().GetAwaiter();
			if (webRequest.result == UnityWebRequest.Result.Success)
			{
				try
				{
					return JsonConvert.DeserializeObject<T>(webRequest.downloadHandler?.text, SensGrid.Converter.Settings);
				}
				catch (Exception exception)
				{
					Debug.LogError($"{id} JsonConvert.DeserializeObject<{typeof(T)}> failed for: {webRequest.downloadHandler.text}");
					Debug.LogException(exception);

				}
			}
			else
			{
				Debug.LogError($"{id} - {webRequest.result}: {webRequest.responseCode}: {webRequest.error} {webRequest.downloadHandler?.text}");
			}
			
		}
		return default;
	}

	private void AddHeaders(UnityWebRequest webRequest)
	{
		MainToken.AuthenticateWithScopedToken(TokenScope, webRequest);
		webRequest.SetRequestHeader("Accept", ApplicationJson);
		// Content-Type is set for GET requests as well.
		webRequest.SetRequestHeader("Content-Type", ApplicationJson);
	}

	//Api Requests
	readonly Dictionary<string, Task<Sprite>> UriToIcon = new Dictionary<string, Task<Sprite>>();

	readonly Dictionary<string, Task<GameObject>> UriToModel = new Dictionary<string, Task<GameObject>>();

	public Task<Sprite> LoadIcon(SensGrid.InstrumentTypeIcon instrumentTypeIcon)
	{
		string uri = instrumentTypeIcon.IconUrl;
		// The task, not the sprite, is cached, so callers arriving during a download await the
		// same request; a failed load stays cached as null for that URI.
		if (UriToIcon.TryGetValue(uri, out Task<Sprite> task))
		{
			return task;
		}

		task = IconTask(uri);
		UriToIcon.Add(uri, task);
		return task;
	}

	static async Task<Sprite> IconTask(string uri)
	{
		var webRequest = UnityWebRequest.Get(uri);
		var texture2DHandler = new DownloadHandlerTexture();
		webRequest.downloadHandler = texture2DHandler;
		await webRequest.SendWebRequest().GetAwaiter();
			
		// Success needs both a successful request and a decoded texture.
		if (webRequest.result != UnityWebRequest.Result.Success || !texture2DHandler.texture)
		{
			Debug.LogError($"{nameof(LoadIcon)} - {webRequest.result}: {webRequest.responseCode}: {webRequest.error} {webRequest.downloadHandler?.text}");
			return null;
		}
				
		Texture2D texture2D = texture2DHandler.texture;
		var imageRect = new Rect(0, 0, texture2D.width, texture2D.height);
		// Pivot is the normalized centre, (0.5,0.5) for any icon size.
		var imageCenter = new Vector2(0.5f, 0.5f);
		return Sprite.Create(texture2D, imageRect, imageCenter);
	}
	GameObject _models;


	/// <summary>
	/// Keyed by the same IconUrl field as icons but in a separate dictionary, so one URL can be
	/// cached both as a sprite and as a model.
	/// </summary>
	public Task<GameObject> LoadModel(SensGrid.InstrumentTypeIcon instrumentTypeModel)
	{
		string uri = instrumentTypeModel.IconUrl;
		if (UriToModel.TryGetValue(uri, out Task<GameObject> task))
		{
			return task;
		}

		task = ModelTask(instrumentTypeModel, uri);
		UriToModel.Add(uri, task);
		return task;
	}

	private async Task<GameObject> ModelTask(SensGrid.InstrumentTypeIcon instrumentTypeModel, string uri)
	{
		var model = new GameObject("InstrumentTypeModel[" + instrumentTypeModel.IconName + "]");
		var asset = model.AddComponent<GltfAsset>();
		asset.ImportSettings = new ImportSettings
		{
		    AnimationMethod = AnimationMethod.None
		};

		// On failure the half-built object is destroyed and null is returned.
		bool success = await asset.Load(uri);

		if (!success)
		{
			UnityEngine.Object.Destroy(model);
			return null;
		}

		// The shared parent is created lazily on the first successful load.
		if (_models == null)
		{
			_models = new GameObject("InstrumentTypeModels");
		}
		model.transform.SetParent(_models.transform);
		// Loaded models are left inactive under the shared parent.
		model.SetActive(false);
		
		return model;
	}
}
