/*
 * Supplies a model item's thumbnail texture, from the base thumbnail cache when it has one and
 * otherwise by reading the image file under the library directory. A local file older than the
 * item's DateModified is downloaded again through the library and stamped with that time, and
 * concurrent loads of the same path share one task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

public class CloudModelThumbnail<TItem> : AsyncThumbnail where TItem : FileLibraryItem, new()
{
	public readonly ICloudModelLibrary<TItem> Library;
	public readonly TItem Data;
	public string ThumbnailPath => Library.GetThumbnailPath(Data);

	public CloudModelThumbnail(ICloudModelLibrary<TItem> library, TItem data)
	{
		Library = library;
		Data = data;
	}

	public override bool GetThumbnail(Action<Texture2D> onThumbnail)
	{
		if (base.GetThumbnail(onThumbnail))
			return true;
		if (Data is null)
			return false;
		LoadFromFile();
		return false;
	}

	/// <summary>
	/// Shared by all instances and never emptied here, so every thumbnail with the same path reuses
	/// the first load's bytes.
	/// </summary>
	private static readonly Dictionary<string, Task<byte[]>> PathToLoadTask = new();
	
	public bool IsLoading { get; private set; }
	protected virtual async void LoadFromFile()
	{
		if (IsLoading || Library == null || string.IsNullOrEmpty(ThumbnailPath)) return;

		try
		{
			IsLoading = true;
			var path = Library.Directory + "/" + ThumbnailPath;
			
			Task<byte[]> loadTask = null;
			lock (PathToLoadTask)
			{
				if (!PathToLoadTask.TryGetValue(path, out loadTask))
				{
					loadTask = LoadFromFile(path);
					PathToLoadTask[path] = loadTask;
				}
			}
			
			var fileBytes = await loadTask;
			if (fileBytes != null)
			{
				var texture = new Texture2D(2, 2);
				texture.LoadImage(fileBytes);
				texture.name = Library.GetName(Data);
				SetThumbnail(texture);
			}
		}
		finally
		{
			IsLoading = false;
		}
	}

	private async Task<byte[]> LoadFromFile(string path)
	{
		// Stamping the downloaded file with DateModified makes this comparison false later, so the
		// file is fetched again only after the item changes.
		if (FileUtilities.GetLastWriteTimeUtc(path) < Data.DateModified)
		{
			path = await Library.DownloadFile(ThumbnailPath);
			if (path == null) return null;

			FileUtilities.SetLastWriteTimeUtc(path, Data.DateModified);
		}

		return await FileUtilities.ReadAllBytesAsync(path);
	}
}
