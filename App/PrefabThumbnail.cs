/*
 * Resolves one prefab's thumbnail from the base class first, then from the shared cache, then by
 * downloading it from cloud files and caching the result.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Api;
using UnityEngine;

public class PrefabThumbnail : AsyncThumbnail
{
	public readonly PrefabThumbnails PrefabThumbnails;
	public readonly string GUID;
	public Dictionary<string, Texture2D> GuidToTexture => PrefabThumbnails.GuidToTexture;

	public PrefabThumbnail(PrefabThumbnails prefabThumbnails, string guid)
	{
		PrefabThumbnails = prefabThumbnails;
		GUID = guid;
	}

	public override bool GetThumbnail(Action<Texture2D> onThumbnail)
	{
		if (base.GetThumbnail(onThumbnail))
		{
			return true;
		}

		// A cached null, left by a failed download, also counts as a hit, so failures are not
		// retried.
		if (GuidToTexture.TryGetValue(GUID, out var tex))
		{
			SetThumbnail(tex);
			return true;
		}

		PrefabThumbnails.CloudFiles.DownloadBuffer("vb_prefabs", PrefabDefinition.GetThumbnailFileName(GUID),
			bytes =>
			{
				try
				{
					// LoadImage resizes this placeholder to the decoded image's size.
					Texture2D tex = new(2, 2, TextureFormat.RGBA32, false);
					tex.LoadImage(bytes, true);
					GuidToTexture[GUID] = tex; //Cache
					SetThumbnail(tex);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}, error =>
			{
				// TryAdd records the failure without replacing an entry already in the cache. A
				// 404 is treated as no thumbnail and is not logged.
				GuidToTexture.TryAdd(GUID, null);
				if (error.ResponseCode != 404)
					error.LogError("Prefab Thumbnail download falied");
			},
			empty =>
			{
				GuidToTexture.TryAdd(GUID, null);
				Debug.LogError("Prefab Thumbnail download falied: Empty Response " + empty.Identity);
			});
		return false;
	}
}
