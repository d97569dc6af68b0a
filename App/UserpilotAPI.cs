using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Allows calling the Userpilot API. Adds useful app data to each request e.g:
/// app_context, app_name, app_version, app_platform, app_branch, app_commit, app_environment, app_region, session_id
/// </summary>
public class UserpilotAPI : IUserpilotAPI
{
	public static readonly FormattedLogger Logger = FormattedLogger.NamedWithOneParameter(nameof(UserpilotAPI), false);
	static void Log(string message) => Logger.IfEnabled?.LogFormat(message);
		
	protected virtual string AppName => Application.productName;
	protected virtual string AppVersion => Application.version;
	protected virtual string AppPlatform => Application.platform.ToString();
	protected virtual string AppBranch => BuildDetails.BranchName;
	/// <summary>
	/// Throws if the commit hash is shorter than seven characters.
	/// </summary>
	protected virtual string AppCommit => BuildDetails.CommitHash.Substring(0,7);
	protected virtual string AppEnvironment => Environments.Current.ToString();
	protected virtual string AppRegion => Regions.Auth.DisplayName;

	/// <summary>
	/// Joined with "::", for example "App::1.2::Android::main::abc1234::Prod::EU::&lt;guid&gt;".
	/// </summary>
	protected virtual string AppContext => string.Join("::", AppName, AppVersion, AppPlatform, AppBranch, AppCommit, AppEnvironment, AppRegion, SessionId);
	/// <summary>
	/// A new dictionary on each access, so every request reads the current environment and region.
	/// </summary>
	protected virtual Dictionary<string, object> AppProperties => new()
	{
		{ "app_context", AppContext },
		{ "app_name", AppName },
		{ "app_version", AppVersion },
		{ "app_platform", AppPlatform },
		{ "app_branch", AppBranch },
		{ "app_commit", AppCommit },
		{ "app_environment", AppEnvironment },
		{ "app_region", AppRegion },
		{ "session_id", SessionId },
	};

	/// <summary>
	/// Set once per instance, so all calls from one object share a session id.
	/// </summary>
	protected virtual string SessionId { get; } = Guid.NewGuid().ToString();

	public readonly IEnvironments Environments;
	public readonly IRegions Regions;
	public readonly IGlobalCoroutineRunner Coroutines;
	public UserpilotAPI(IEnvironments environments, IRegions regions, IGlobalCoroutineRunner coroutines)
	{
		Environments = environments;
		Regions = regions;
		Coroutines = coroutines;
	}

	/// <summary>
	/// Associates the current UI user with the app's context.
	/// </summary>
	/// <param name="accessToken">The Userpilot API access token</param>
	public void Identify(string accessToken)
	{
		var body = new Dictionary<string, object>
		{
			{ "app_properties", AppProperties }
		};

		// Sending runs as a coroutine and returns at once; the caller never sees failures, which
		// are only logged.
		Coroutines.StartCoroutine(SendWebRequest(LorsaniaCloud.ConsumptionAPI.UserpilotIdentify, JsonConvert.SerializeObject(body), accessToken));
	}


	/// <summary>
	/// Tracks Application / User interactions
	/// </summary>
	/// <param name="accessToken">The Userpilot API access token.</param>
	/// <param name="eventName">A descriptive name for the event. This name must not be an empty string</param>
	/// <param name="metadata">An optional dictionary of key-value pairs to specify when your interactin / event was triggered. Any values can be added, but advised to use string | double | int(32 or 64).</param>
	public void Track(string accessToken, string eventName, Dictionary<string, object> metadata)
	{
		var body = new Dictionary<string, object>
		{
			{ "event_name", eventName },
			{ "app_properties", AppProperties },
			{ "app_metadata", metadata }
		};

		// metadata may be null and is then serialized as JSON null.
		Coroutines.StartCoroutine(SendWebRequest(LorsaniaCloud.ConsumptionAPI.UserpilotTrack, JsonConvert.SerializeObject(body), accessToken));
	}

	IEnumerator SendWebRequest(string url, string body, string accessToken)
	{
		using var request = UnityWebRequest.Post(url, body, "application/json");
		request.SetRequestHeader("Authorization", $"Bearer {accessToken}");
		// The response body is read after the request finishes, on failure as well, so the
		// server's error text is logged.
		yield return request.SendWebRequest();
		var text = request.downloadHandler.text;

		if (request.result != UnityWebRequest.Result.Success)
		{
			Debug.LogError($"Userpilot API request failed - {request.error}: {text}");
		}
		else
		{
			Log($"Userpilot API request succeeded: {text}");
		}
	}
}
