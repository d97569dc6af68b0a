/*
 * Moves blob objects in two steps: an authenticated GET asks the cloud files service for a
 * download or upload URL, and the transfer then runs against that URL. The public Download and
 * Upload methods only start the matching routine on the injected coroutine runner. Each URL
 * request carries the tenant id (0 when no provider resolves), the project guid, and an escaped
 * bucket/object path. A failed URL request is logged and then reported through the error callback
 * or through onComplete(false, message).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using VALVIDEX.Api;
using VALVIDEX.Api.Forge;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class CloudFilesApi : ICloudFilesApi
{
	public static readonly FormattedLogger
		Logger = FormattedLogger.NamedWithOneParameter(nameof(CloudFilesApi), false);

	public readonly ICoroutineRunner CoroutineRunner;

	public readonly IMainToken MainToken;

	/// <summary>
	/// Nothing is written when Logger.IfEnabled is null.
	/// </summary>
	static void Log(string message)
	{
		Logger.IfEnabled?.LogFormat(message);
	}

	public CloudFilesApi(IGlobalCoroutineRunner coroutineRunner, IMainToken mainToken)
	{
		CoroutineRunner = coroutineRunner;
		MainToken = mainToken;
	}

	public void DownloadBuffer(string bucketKey, string objectKey, Action<byte[]> success,
		ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null,
		CancellationToken cancellationToken = default)
	{
		CoroutineRunner.StartCoroutine(DownloadBufferRoutine(bucketKey, objectKey, success, error, empty,
			progress, cancellationToken));
	}

	public void DownloadFile(string bucketKey, string objectKey, string filePath, Action success, ApiErrorAction error,
		ApiEmptyResponseAction empty, ApiProgressAction progress = null,
		CancellationToken cancellationToken = default)
	{
		CoroutineRunner.StartCoroutine(DownloadFileRoutine(bucketKey, objectKey, filePath, success, error,
			empty, progress, cancellationToken));
	}

	public void UploadFileData(string bucketKey, string objectKey, byte[] data,
		Action<bool, string> onComplete)
	{
		CoroutineRunner.StartCoroutine(UploadFileDataRoutine(bucketKey, objectKey, data,
			onComplete));
	}

	public IEnumerator DownloadBufferRoutine(string bucketKey, string objectKey, Action<byte[]> success,
		ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null,
		CancellationToken cancellationToken = default)
	{
		// Yielding the nested enumerator runs it to completion. The check below relies on Current
		// keeping the last yielded value: the URL on success, and null after a failed request.
		var getBlobReadTokenInfo = GetBlobReadTokenInfo(bucketKey, objectKey, error);
		yield return getBlobReadTokenInfo;

		// On failure the error callback has already run, so the routine just stops here.
		if (getBlobReadTokenInfo.Current is not string url) {
			yield break;
		}

		ForgeApi.Instance.DownloadBuffer(url, null,
			success,
			error, empty,
			progress, cancellationToken
		);
	}

	public IEnumerator DownloadFileRoutine(string bucketKey, string objectKey, string filePath, Action success,
		ApiErrorAction error, ApiEmptyResponseAction empty, ApiProgressAction progress = null,
		CancellationToken cancellationToken = default)
	{
		var getBlobReadTokenInfo = GetBlobReadTokenInfo(bucketKey, objectKey, error);
		yield return getBlobReadTokenInfo;

		if (getBlobReadTokenInfo.Current is not string url) {
			yield break;
		}

		ForgeApi.Instance.DownloadFile(filePath, url, null,
			success,
			error, empty,
			progress, cancellationToken
		);
	}

	/// <summary>
	/// While waiting it yields null, and only on success does it yield the download URL as its
	/// final value.
	/// </summary>
	IEnumerator<string> GetBlobReadTokenInfo(string bucketKey, string objectKey, ApiErrorAction error)
	{
		var tenantId = Injector.TryResolve<ICurrentTenantIdProvider>()?.TenantId ?? 0;
		var projectGuid = Injector.TryResolve<IProjectGuidProvider>()?.Value;
		// Each part is escaped separately, so a '/' inside a key does not add a path segment; for
		// example, "a/b" becomes "a%2Fb".
		var objectPath = $"{Uri.EscapeDataString(bucketKey)}/{Uri.EscapeDataString(objectKey)}";

		var url = LorsaniaCloud.CloudFilesAPI.BlobReadTokenUrl(tenantId, projectGuid, objectPath);

		var request = UnityWebRequest.Get(url);
		MainToken.Authenticate(request);

		request.SendWebRequest();

		// An IEnumerator<string> cannot yield the send operation, so the request is polled once
		// per frame, keeping Current null until the URL arrives.
		while (!request.isDone) {
			yield return null;
		}

		if (request.result != UnityWebRequest.Result.Success) {
			var apiError = new ApiError(request.responseCode, url, request.error,
				request.downloadHandler.text, request.GetResponseHeaders());
			Debug.LogError(apiError.ToStringDetailed("Error getting BlobReadTokenUrl"));
			error?.Invoke(apiError);
			yield break;
		}

		var info = JsonConvert.DeserializeObject<BlobReadTokenInfo>(request.downloadHandler.text);
		Log("Download URL: " + info.DownloadUrl);
		yield return info.DownloadUrl;
	}

	IEnumerator UploadFileDataRoutine(string bucketKey, string objectKey, byte[] data,
		Action<bool, string> onComplete)
	{
		var tenantId = Injector.TryResolve<ICurrentTenantIdProvider>()?.TenantId ?? 0;
		var projectGuid = Injector.TryResolve<IProjectGuidProvider>()?.Value;
		var objectPath = $"{Uri.EscapeDataString(bucketKey)}/{Uri.EscapeDataString(objectKey)}";

		var url = LorsaniaCloud.CloudFilesAPI.BlobWriteTokenUrl(tenantId, projectGuid, objectPath);

		var request = UnityWebRequest.Get(url);
		MainToken.Authenticate(request);

		// This routine is untyped, so it can yield the send operation directly instead of polling.
		yield return request.SendWebRequest();

		if (request.result != UnityWebRequest.Result.Success) {
			var apiError = new ApiError(request.responseCode, url, request.error,
				request.downloadHandler.text, request.GetResponseHeaders());
			Debug.LogError(apiError.ToStringDetailed("Error getting BlobWriteTokenUrl"));
			// The caller receives the same detailed text that was logged.
			onComplete?.Invoke(false, apiError.ToStringDetailed("Error getting BlobWriteTokenUrl"));
			yield break;
		}

		var info = JsonConvert.DeserializeObject<BlobWriteTokenInfo>(request.downloadHandler.text);
		Log("Upload URL: " + info.UploadUrl);
		// CloudFileUpload sends the bytes to the returned URL and reports the outcome through
		// onComplete.
		var upload = new CloudFileUpload(info.UploadUrl, objectKey, data, onComplete);
		yield return upload.UploadData();
	}
}
