/*
 * Base for a library of downloadable model items described by a JSON manifest in an
 * environment-specific directory. Initialize downloads the manifest when an API is set, loads it
 * into a FileLibrarian, indexes items by GUID, then runs queued initialization callbacks;
 * LoadModel waits for that before resolving a GUID. Loading an item downloads its file when
 * missing or out of date, imports it through the subclass and notifies callers, merging concurrent
 * requests for the same item and for the same file path. Counters drive a progress notification,
 * and ValidateAndGetError checks a manifest against the files on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public abstract class CloudModelLibrary<TItem> : ICloudModelLibrary<TItem> where TItem : FileLibraryItem, new()
{
	/// <summary>
	/// Filled by GatherGuidToItem from the manifest; when two items share a GUID the first one read
	/// keeps the key.
	/// </summary>
	private readonly Dictionary<string, TItem> GuidToItem = new();
	public readonly IMainToken MainToken;
	private IRootNotification _rootNotification;

	/// <summary>
	/// _itemsLoading counts started loads and _itemsLoaded finished ones; the root notification
	/// shows Success once the finished count catches up.
	/// </summary>
	private int _itemsLoaded, _itemsLoading;

	/// <summary>
	/// Maps an item being loaded to the combined callbacks of every caller waiting on it; an entry
	/// lives from the first request until the import finishes or throws.
	/// </summary>
	private readonly Dictionary<TItem, Action<TItem>> CurrentlyLoading = new();

	// Avoid duplicate requests.
	private readonly Dictionary<string, Task<string>> RelativePathToDownloadTask = new();

	private FileLibrarian<TItem> _librarian;

	public FileLibrarian<TItem> Librarian => _librarian;

	public event Action<TItem> OnItemLoaded;
	public abstract string DefaultDirectory { get; }
	private readonly string EnvironmentItemsDirectory;
	public abstract FileLibraryAPI FileLibraryAPI { get; }

	public virtual string ManifestFileName => "manifest.json";
	public virtual string ApiName => typeof(TItem).Name + "s";
	public string Directory => EnvironmentItemsDirectory;

	public abstract string GetName(TItem item);
	public abstract string GetGuid(TItem item);
	public abstract string GetModelPath(TItem item);
	public abstract string GetThumbnailPath(TItem item);

	public abstract bool IsModelLoaded(TItem item);
	public abstract Task ImportModelAsync(TItem item);
	public bool IsInitialized => _librarian != null;

	/// <summary>
	/// Null until the manifest has been loaded.
	/// </summary>
	public Dictionary<string, TItem>.ValueCollection AllItems => _librarian?.Library.PathToFile.Values;

	public CloudModelLibrary(IMainToken mainToken, IEnvironments environments)
	{
		MainToken = mainToken;
		// DefaultDirectory is called from this base constructor, so an override must not depend on
		// fields set in a subclass constructor; e.g. "Models" with environment "Dev" gives
		// "Models-Dev".
		if (environments != null) EnvironmentItemsDirectory = $"{DefaultDirectory}-{environments.Current}";
	}

	public async void Initialize()
	{
		if (_rootNotification != null) return; // Already initialized or in the process of initializing.

		_rootNotification = Notifications.Create($"Loading {ApiName}");
		var notification = _rootNotification.AddSubNotification("Downloading Manifest");

		if (FileLibraryAPI is not null)
		{
			// Without an API the copy of the manifest already in Directory is used.
			await DownloadFile(ManifestFileName);
		}
		notification.Text = "Loading Manifest";

		_librarian = LoadManifest(Directory);
		// On a null result the method returns with IsInitialized still false, and because
		// _rootNotification is already set, later Initialize calls return at once.
		if (_librarian == null)
		{
			notification.Set($"Failed to load {ApiName} Manifest", NotificationStatus.Error);
			return;
		}
		GatherGuidToItem(_librarian.Library.PathToFile, GuidToItem);
		notification.Set($"Loaded Manifest", NotificationStatus.Success);
		_rootNotification.DeactivateAfterTime();

		InvokeOnInitialized();
	}

	/// <summary>
	/// Rebuilds guidToItem from scratch; duplicate GUIDs are logged and the earlier item is kept.
	/// </summary>
	public void GatherGuidToItem(Dictionary<string, TItem> pathToItem, Dictionary<string, TItem> guidToItem)
	{
		guidToItem.Clear();

		foreach (var item in pathToItem.Values)
		{
			if (!guidToItem.TryAdd(GetGuid(item), item))
				Debug.LogError($"Duplicate Item GUID in manifest: {GetGuid(item)} is used by '{GetName(guidToItem[GetGuid(item)])}' and '{GetName(item)}'.");
		}
	}

	private Action _onInitialized;

	private void InvokeOnInitialized()
	{
		lock (_librarian)
		{
			var action = CommonUtilities.Nullify(ref _onInitialized);
			action?.Invoke();
		}
	}

	/// <summary>
	/// Runs the callback at once when the manifest is loaded, otherwise queues it and starts
	/// initialization.
	/// </summary>
	public void OnInitialized(Action onInitialized)
	{
		if (IsInitialized)
		{
			onInitialized();
			return;
		}
		_onInitialized += onInitialized;
		// Checks again after subscribing so a callback added just as initialization completed
		// still runs; otherwise Initialize is called, which returns at once if loading is already
		// under way.
		if (IsInitialized) InvokeOnInitialized();
		else Initialize();
	}

	public bool TryGetItem(string guid, out TItem item) => GuidToItem.TryGetValue(guid, out item);
	/// <summary>
	/// Requires initialization first, since _librarian is null until the manifest loads.
	/// </summary>
	public bool TryGetState(string relativePath, out FileLibraryItemState<TItem> state) => _librarian.TryGetState(relativePath, out state);

	/// <summary>
	/// An unknown GUID calls back with null, an already loaded model calls back immediately, and
	/// calls made before initialization are replayed once it completes.
	/// </summary>
	public void LoadModel(string guid, Action<TItem> onItemLoaded)
	{
		if (!IsInitialized)
		{
			OnInitialized(() => LoadModel(guid, onItemLoaded));
			return;
		}
		if (!GuidToItem.TryGetValue(guid, out var item))
		{
			onItemLoaded?.Invoke(null);
			return;
		}
		if (IsModelLoaded(item))
		{
			onItemLoaded?.Invoke(item);
			return;
		}
		DownloadIfOutdatedAndLoadItem(item, onItemLoaded);
	}

	/// <summary>
	/// Every call counts toward the root notification totals, including calls merged into an
	/// existing load, because the finally block also runs after that early return.
	/// </summary>
	private async void DownloadIfOutdatedAndLoadItem(TItem item, Action<TItem> onItemLoaded)
	{
		ISubNotification notification = null;
		try
		{
			_itemsLoading++;
			UpdateRootNotification();

			lock (CurrentlyLoading)
			{
				Action<TItem> existingEvent;
				// A later request for an item already loading only adds its callback to the
				// pending delegate; the first load invokes them all.
				if (CurrentlyLoading.TryGetValue(item, out existingEvent))
				{
					existingEvent += onItemLoaded;
					if (existingEvent is not null) CurrentlyLoading[item] = existingEvent;
					return;
				}

				CurrentlyLoading[item] = onItemLoaded;
			}

			notification = _rootNotification.AddSubNotification("");

			var filePath = string.Empty;
			// Downloads when the librarian has no state for the path or reports it out of date;
			// otherwise the existing local file is imported.
			if (!_librarian.TryGetState(item.Path, out var status) || status.IsOutOfDate)
			{
				notification.Text = $"Downloading {GetName(item)}";
				filePath = await DownloadFile(item.Path);
				// The date is applied only after a download that returned a path and when the
				// state has an item.
				if (filePath != null && status.Item != null) status.ApplyDateModifiedToFile();
			}
			else filePath = status.AbsolutePath;

			notification.Text = $"Loading {GetName(item)}";
			await ImportModelAsync(item);

			// Removing the entry here collects callbacks added by merged requests during download
			// and import, replacing the original parameter value.
			lock (CurrentlyLoading)
				CurrentlyLoading.Remove(item, out onItemLoaded);

			if (IsModelLoaded(item)) notification.Set($"Loaded {GetName(item)}", NotificationStatus.Success);
			else
			{
				// If the file is on disk the failure happened during import, otherwise during
				// download.
				var stage = File.Exists(filePath) ? "Load" : "Download";
				notification.Set($"Failed to {stage} {GetName(item)}", NotificationStatus.Error);
			}

			// Callbacks run even when the model failed to load, so listeners should check
			// IsModelLoaded.
			OnItemLoaded?.Invoke(item);
			onItemLoaded?.Invoke(item);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			if (notification != null) notification.Status = NotificationStatus.Error;
			// On an exception every waiting callback receives null instead of the item.
			Action<TItem> pending = null;
			lock (CurrentlyLoading)
				CurrentlyLoading.Remove(item, out pending);
			pending?.Invoke(null);
		}
		finally
		{
			_itemsLoaded++;
			UpdateRootNotification();
		}
	}

	/// <summary>
	/// Concurrent and later calls for the same relative path share one task, so each path's
	/// download starts at most once per library; an empty path returns null.
	/// </summary>
	public async Task<string> DownloadFile(string relativePath)
	{
		if (string.IsNullOrEmpty(relativePath)) return null;

		Task<string> task = null;
		lock (RelativePathToDownloadTask)
		{
			if (!RelativePathToDownloadTask.TryGetValue(relativePath, out task))
			{
				task = DownloadFileInternal(relativePath);
				RelativePathToDownloadTask[relativePath] = task;
			}
		}
		return await task;
	}

	private async Task<string> DownloadFileInternal(string relativePath)
	{
		var filePath = Path.Combine(Directory, relativePath);
		// Rejects relative paths such as "../x" that would resolve outside Directory before any
		// request is sent.
		if (!IsInsideDirectory(filePath))
		{
			Debug.LogError($"Refusing to download '{relativePath}' from {ApiName} API: path is outside '{Directory}'.");
			return null;
		}

		var url = FileLibraryAPI.GetFileDownloadURL(relativePath);

		// Three attempts with waits of 5 then 10 seconds between them; after the third failure the
		// result is null.
		var maxAttempts = 3;
		var currentAttempt = 0;
		var retryDelayMs = 5000; // 5 seconds

		while (true) 
		{
			// A fresh request is created for each attempt and disposed at the end of that loop
			// pass.
			using var request = UnityWebRequest.Get(url);
			MainToken.Authenticate(request);

			await request.SendWebRequest();
			currentAttempt++;

			if (IsDownloadSuccess(request, relativePath, currentAttempt, maxAttempts))
			{
				// Creates any missing folders on the target path before writing.
				System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				FileUtilities.WriteAllBytes(filePath, request.downloadHandler.data);
				return filePath;
			}

			if (currentAttempt >= maxAttempts) return null;

			await Task.Delay(retryDelayMs);
			retryDelayMs *= 2;
		}
	}

	private bool IsInsideDirectory(string filePath)
	{
		// The root gets exactly one trailing separator so a sibling such as "Models-Dev2" does not
		// match the prefix "Models-Dev"; an empty Directory means the current working directory.
		var root = Path.GetFullPath(string.IsNullOrEmpty(Directory) ? "." : Directory)
			.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		var fullPath = Path.GetFullPath(filePath);
		return fullPath.StartsWith(root, StringComparison.Ordinal);
	}

	private bool IsDownloadSuccess(UnityWebRequest request, string relativePath, int currentAttempt, int maxAttempts)
	{
		if (request.result != UnityWebRequest.Result.Success)
		{
			Debug.LogError($"Failed to download '{relativePath}' from {ApiName} API" +
			               $" (Attempt {currentAttempt}/{maxAttempts}): {request.error}");
			return false;
		}

		// A successful response with an empty body counts as a failure and is retried.
		if (request.downloadedBytes == 0)
		{
			Debug.LogError($"Failed to download '{relativePath}' from {ApiName} API" +
			               $" (Attempt {currentAttempt}/{maxAttempts}): 0 bytes downloaded");
			return false;
		}

		return true;
	}

	private void UpdateRootNotification()
	{
		// For example 3 of 3 done shows "Loading Items 3/3" with Success and schedules hiding; a
		// new load raises the total and cancels that.
		var complete = _itemsLoaded >= _itemsLoading;
		_rootNotification.Set($"Loading Items {_itemsLoaded}/{_itemsLoading}",
			complete ? NotificationStatus.Success : NotificationStatus.None);
		
		if (complete) _rootNotification.DeactivateAfterTime();
		else _rootNotification.CancelDeactivateAfterTime();
	}

	/// <summary>
	/// Returns null when the file is absent or reading it throws; the exception is logged.
	/// </summary>
	public static FileLibrarian<TItem> LoadManifest(string directory, string fileName = "manifest.json")
	{
		try
		{
			var path = Path.Combine(directory, fileName);

			if (FileUtilities.Exists(path))
				return FileLibrarian<TItem>.ReadLibraryFile(path);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		return null;
	}

	/// <summary>
	/// Returns the first problem found as a message, or null when none is found. Each item's GUID,
	/// name, path and librarian state are checked, optionally that its file exists, and finally
	/// that every file under Directory except .git contents, ReadMe.md and the manifest is
	/// referenced by some item.
	/// </summary>
	public string ValidateAndGetError(FileLibrarian<TItem> librarian, bool expectAllFilesOnDisk)
	{
		var canonicalGuids = new Dictionary<string, TItem>();
		var allFilesOnDisk = System.IO.Directory.GetFiles(Directory, "*", SearchOption.AllDirectories);
		var gitFolder = Path.Combine(Directory, ".git");
		var repoReadMe = Path.Combine(Directory, "ReadMe.md");
		var onDisk = new HashSet<string>(allFilesOnDisk.Length);
		foreach (var path in allFilesOnDisk)
		{
			// GetFiles returns paths prefixed with Directory, so comparing against the combined
			// .git and ReadMe paths skips them regardless of case.
			if (path.StartsWith(gitFolder, StringComparison.OrdinalIgnoreCase) ||
			    path.Equals(repoReadMe, StringComparison.OrdinalIgnoreCase)) continue;
			onDisk.Add(SanitizePath(path));
		}

		var manifestPath = SanitizePath(Path.Combine(Directory, ManifestFileName));
		onDisk.Remove(manifestPath);

		foreach (var item in librarian.Library.PathToFile.Values)
		{
			if (item is null) return "Null item found in manifest.";
			if (string.IsNullOrWhiteSpace(GetGuid(item))) return $"Empty GUID found in manifest for '{GetName(item)}'.";
			if (!canonicalGuids.TryAdd(GetGuid(item), item))
				return $"Duplicate GUID '{GetGuid(item)}' found in manifest for" +
				       $" '{GetName(item)}' and '{canonicalGuids[GetGuid(item)]}'.";
			if (string.IsNullOrWhiteSpace(GetName(item))) return $"Empty name found in manifest for '{GetGuid(item)}'.";
			if (string.IsNullOrWhiteSpace(item.Path)) return $"Empty path found in manifest for '{GetName(item)}'.";

			if (!librarian.TryGetState(item.Path, out var state)) return $"State not found in manifest for '{item.Path}'.";
			if (state.Item != item) return $"State item does not match manifest item for '{item.Path}'.";
			if (expectAllFilesOnDisk && !File.Exists(state.AbsolutePath))
				return $"File not found for '{GetName(item)}' ({state.AbsolutePath}).";

			// Each file the item references is removed from the on-disk set, so whatever remains
			// afterwards is unlisted.
			foreach (var file in item.EnumerateFiles())
			{
				manifestPath = librarian.GetAbsolutePath(file);
				manifestPath = SanitizePath(manifestPath);
				onDisk.Remove(manifestPath);
			}
		}

		if (onDisk.Count > 0)
			return $"The following files exist on disk but are not included in the manifest: {onDisk.DeepToString(", ", false, 100)}";

		return null;
	}

	/// <summary>
	/// Passes the path through LorsaniaPath's NotLorsania and switches to forward slashes so
	/// on-disk and manifest paths compare equal.
	/// </summary>
	private static string SanitizePath(string path)
	{
		return new LorsaniaPath(path).NotLorsania.Replace('\\','/');
	}
}
