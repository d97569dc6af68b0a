/*
 * Fetches the versions file through the config API in a coroutine started by the constructor,
 * decrypts the response and stores it in the shared versioning value that the version and news
 * views subscribe to. Dispose stops the coroutine while it is still referenced.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads application version info from the server
/// </summary>
public class ApplicationVersionController : IDisposable
{
	private const string VersionFile = "versions.json";

	public readonly IApplicationVersioning Versioning;
	public readonly IConfigApi ConfigApi;
	public readonly ICoroutineRunner CoroutineRunner;
	
	private Coroutine _loadingCoroutine;

	public ApplicationVersionController(IApplicationVersioning versioning, IConfigApi configApi, ICoroutineRunner coroutineRunner)
	{
		Versioning = versioning;
		ConfigApi = configApi;
		CoroutineRunner = coroutineRunner;
		// Loading begins as soon as the object is constructed; no other call is needed to start
		// it.
		_loadingCoroutine = CoroutineRunner.StartCoroutine(LoadVersionInfo());
	}

	public void Dispose()
	{
		if (_loadingCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(_loadingCoroutine);
			_loadingCoroutine = null;
		}
	}

	private IEnumerator LoadVersionInfo()
	{
		var filePath = ConfigApi.GetFileURL(VersionFile);
		// using var disposes the request when the iterator finishes, including the early yield
		// break.
		using var request = UnityWebRequest.Get(filePath);
		yield return request.SendWebRequest();

		// On any non-success result, the result code, error and any response text are logged and
		// the value is left unchanged, so listeners keep what they had.
		if (request.result != UnityWebRequest.Result.Success)
		{
			Debug.LogError($"Failed to get {VersionFile}: {request.result} {request.error} {request.downloadHandler?.text}");
			yield break;
		}

		// set models to loaded state
		Versioning.Value = ConfigApi.DecryptResponse<ApplicationVersioningInfo>(request);
	}
}
