/*
 * Owns the guid-to-texture cache shared by every PrefabThumbnail it creates, and uploads new
 * thumbnails as PNG under the file name those thumbnails download.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabThumbnails : IPrefabThumbnails
{
	public readonly ICloudFilesApi CloudFiles;
	public readonly Dictionary<string, Texture2D> GuidToTexture = new Dictionary<string, Texture2D>();

	public PrefabThumbnails(ICloudFilesApi cloudFiles)
	{
		CloudFiles = cloudFiles;
	}

	public PrefabThumbnail GetThumbnail(PrefabDefinition definition) => new PrefabThumbnail(this, definition.Guid);

	public void SaveTexture(string guid, Texture2D texture)
	{
		// The texture is cached before encoding, so it is available locally even if the upload
		// fails or is skipped.
		GuidToTexture[guid] = texture;
		byte[] bytes = texture.EncodeToPNG();
		if (bytes.IsNullOrEmpty())
		{
			Error("Empty Texture Data");
			return;
		}

		string fileName = PrefabDefinition.GetThumbnailFileName(guid);
		CloudFiles.UploadFileData("vb_prefabs", fileName, bytes, (success, message) =>
		{
			if (!success)
				Error(message);
		});

		static void Error(string error)
		{
			Debug.LogError("Prefab Thumbnail upload failed: " + error);
		}
	}
}
