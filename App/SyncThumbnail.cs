using System;
using UnityEngine;

/// <summary>
/// A thumbnail that is already at hand: every request is answered at once.
/// </summary>
public class SyncThumbnail : IThumbnail
{
	private readonly Texture2D Thumbnail;

	public SyncThumbnail(Texture2D thumbnail)
	{
		Thumbnail = thumbnail;
	}

	public bool GetThumbnail(Action<Texture2D> onThumbnail)
	{
		onThumbnail?.Invoke(Thumbnail);
		return true;
	}

	/// <summary>
	/// Nothing to do: no callback is ever kept.
	/// </summary>
	public void Unregister(Action<Texture2D> onThumbnail)
	{
	}
}
