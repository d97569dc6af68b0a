using System;
using System.Collections;
using UnityEngine.Networking;

/// <summary>
/// Puts file data to a signed blob write link and reports the outcome through onComplete: true with
/// the object key, or false with the error text.
/// </summary>
public class CloudFileUpload
{
	readonly string UploadUrl;
	readonly string ObjectKey;
	readonly byte[] Data;
	readonly Action<bool, string> OnComplete;

	public CloudFileUpload(string uploadUrl, string objectKey, byte[] data, Action<bool, string> onComplete)
	{
		UploadUrl = uploadUrl;
		ObjectKey = objectKey;
		Data = data;
		OnComplete = onComplete;
	}

	public IEnumerator UploadData()
	{
		using var request = UnityWebRequest.Put(UploadUrl, Data);
		// The signed link stores the body as one block blob.
		request.SetRequestHeader("x-ms-blob-type", "BlockBlob");

		yield return request.SendWebRequest();

		if (request.result != UnityWebRequest.Result.Success) {
			OnComplete?.Invoke(false, $"Error uploading {ObjectKey}: ({request.responseCode}) {request.error}");
			yield break;
		}

		OnComplete?.Invoke(true, ObjectKey);
	}
}
