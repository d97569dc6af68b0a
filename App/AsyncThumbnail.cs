using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A thumbnail that may arrive later: callers asking before it is set are called back once it is.
/// </summary>
public class AsyncThumbnail : IThumbnail
{
	private readonly List<Action<Texture2D>> Callbacks = new List<Action<Texture2D>>();
	private Texture2D _thumbnail;
	private bool _isSet;

	/// <summary>
	/// True once anyone has asked for the thumbnail.
	/// </summary>
	public bool WantsThumbnail { get; private set; }

	/// <summary>
	/// Calls back at once and returns true when the thumbnail is set; else keeps the callback for
	/// SetThumbnail and returns false.
	/// </summary>
	public virtual bool GetThumbnail(Action<Texture2D> onThumbnail)
	{
		WantsThumbnail = true;
		if (_isSet)
		{
			onThumbnail?.Invoke(_thumbnail);
			return true;
		}
		if (onThumbnail != null && !Callbacks.Contains(onThumbnail))
			Callbacks.Add(onThumbnail);
		return false;
	}

	public void Unregister(Action<Texture2D> onThumbnail) => Callbacks.Remove(onThumbnail);

	/// <summary>
	/// Sets the thumbnail (null when there is none) and calls back everyone waiting for it.
	/// </summary>
	public void SetThumbnail(Texture2D thumbnail)
	{
		_thumbnail = thumbnail;
		_isSet = true;
		var callbacks = Callbacks.ToArray();
		Callbacks.Clear();
		foreach (var callback in callbacks)
			callback(thumbnail);
	}

	/// <summary>
	/// Sets the thumbnail only when none has been set yet.
	/// </summary>
	public bool TrySetThumbnail(Texture2D thumbnail)
	{
		if (_isSet) return false;
		SetThumbnail(thumbnail);
		return true;
	}

	/// <summary>
	/// Frees the texture held (thumbnails that own their texture, e.g. ResourceThumbnail, are IDisposable).
	/// </summary>
	public void Dispose()
	{
		if (_thumbnail != null) UnityEngine.Object.Destroy(_thumbnail);
		_thumbnail = null;
	}
}
