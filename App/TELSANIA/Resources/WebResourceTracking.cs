using VALVIDEX.Api;
using VALVIDEX.Api.Forge;
using VALVIDEX.Api.Forge.OSS;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class VbHosts
{
	public readonly string ConsumptionUrl;
	public readonly string ConsumptionKey;

	public readonly string ConvertStartUrl;
	public readonly string ConvertStartKey;

	public readonly string RhinoUrl;
	public readonly string RhinoKey;

	public readonly string LorsaniaUrl;
	public readonly string LorsaniaKey;

	public readonly string ProgrammeUrl;
	public readonly string ProgrammeKey;

	public readonly string TenantsUrl;
	public readonly string TenantsKey;

	public readonly string MaterialsUrl;
	public readonly string MaterialsKey;

	public VbHosts(string consumptionUrl, string consumptionKey, string convertStartUrl, string convertStartKey, string rhinoUrl, string rhinoKey, string lorsaniaUrl, string lorsaniaKey, string programmeUrl, string programmeKey, string tenantsUrl, string tenantsKey, string materialsUrl, string materialsKey)
	{
		ConsumptionUrl = consumptionUrl;
		ConsumptionKey = consumptionKey;
		ConvertStartUrl = convertStartUrl;
		ConvertStartKey = convertStartKey;
		RhinoUrl = rhinoUrl;
		RhinoKey = rhinoKey;
		LorsaniaUrl = lorsaniaUrl;
		LorsaniaKey = lorsaniaKey;
		ProgrammeUrl = programmeUrl;
		ProgrammeKey = programmeKey;
		TenantsUrl = tenantsUrl;
		TenantsKey = tenantsKey;
		MaterialsUrl = materialsUrl;
		MaterialsKey = materialsKey;
	}
}

public static class VbApiHosts
{
	#region TELSANIA-CommonLib

	public static ConsumptionAPI ConsumptionAPI { get; private set; }

	public static ConvertAPI ConvertAPI { get; private set; }

	public static RhinoAPI RhinoAPI { get; private set; }

	public static ArPublishAPI ArPublishAPI { get; private set; }

	public static ProgrammeAPI ProgrammeAPI { get; private set; }

	public static TenantsAPI TenantsAPI { get; private set; }

	public static EventsAPI EventsAPI { get; private set; }

	public static MaterialsAPI MaterialsAPI { get; private set; }

	public static SensgridAPI SensGridAPI { get; private set; }

	public static void SetToLocal()
	{
		ConsumptionAPI = global::ConsumptionAPI.Local;
		ConvertAPI = global::ConvertAPI.Local;
		RhinoAPI = global::RhinoAPI.Local;
		ArPublishAPI = global::ArPublishAPI.Local;
		ProgrammeAPI = global::ProgrammeAPI.Local;
		TenantsAPI = global::TenantsAPI.Local;
		EventsAPI = global::EventsAPI.Local;
		MaterialsAPI = global::MaterialsAPI.Local;
		SensGridAPI = SensgridAPI.Local;
	}

	public static void SetToDev()
	{
		ConsumptionAPI = global::ConsumptionAPI.Dev;
		ConvertAPI = global::ConvertAPI.Dev;
		RhinoAPI = global::RhinoAPI.Dev;
		ArPublishAPI = global::ArPublishAPI.Dev;
		ProgrammeAPI = global::ProgrammeAPI.Dev;
		TenantsAPI = global::TenantsAPI.Dev;
		EventsAPI = global::EventsAPI.Dev;
		MaterialsAPI = global::MaterialsAPI.Dev;
		SensGridAPI = SensgridAPI.Dev;
	}

	public static void SetToUat()
	{
		ConsumptionAPI = global::ConsumptionAPI.Uat;
		ConvertAPI = global::ConvertAPI.Uat;
		RhinoAPI = global::RhinoAPI.Uat;
		ArPublishAPI = global::ArPublishAPI.Uat;
		ProgrammeAPI = global::ProgrammeAPI.Uat;
		TenantsAPI = global::TenantsAPI.Uat;
		EventsAPI = global::EventsAPI.Uat;
		MaterialsAPI = global::MaterialsAPI.Uat;
		SensGridAPI = SensgridAPI.Uat;
	}

	public static void SetToProd()
	{
		ConsumptionAPI = global::ConsumptionAPI.Prod;
		ConvertAPI = global::ConvertAPI.Prod;
		RhinoAPI = global::RhinoAPI.Prod;
		ArPublishAPI = global::ArPublishAPI.Prod;
		ProgrammeAPI = global::ProgrammeAPI.Prod;
		TenantsAPI = global::TenantsAPI.Prod;
		EventsAPI = global::EventsAPI.Prod;
		MaterialsAPI = global::MaterialsAPI.Prod;
		SensGridAPI = SensgridAPI.Prod;
	}

	static VbApiHosts()
	{
		// Dev is the default until SetEnvironment is called.
		SetToDev();
	}
	#endregion TELSANIA-CommonLib
#region Extensions
	public static void SetEnvironment(UserEnvironment environment)
	{
		switch (environment)
		{
			case UserEnvironment.LCL:
				SetToLocal();
				break;
			case UserEnvironment.DEV:
				SetToDev();
				break;
			case UserEnvironment.UAT:
				SetToUat();
				break;
			// Any value other than LCL, DEV or UAT, including values added later, falls through to
			// production.
			default:
				SetToProd();
				break;
		}
	}
	#endregion Extensions
}

/// <summary>
/// An interface for tenant-dependent URI builders.
/// </summary>
public interface ITenantUriBuilder
{
	/// <summary>
	/// The name of the URI used to do a login/registration redirect to determine the user's identity.
	/// </summary>
	string BuildAuthorizeUri(TenantDetails details);

	/// <summary>
	/// The name of the URI used to retrieve an access token.
	/// </summary>
	string BuildTokenUri(TenantDetails details);

	/// <summary>
	/// The name of the URI used to logout of the tenant's system upon log-out.
	/// </summary>
	string BuildSignoutUri(TenantDetails details);

	string BuildTokenScopes(TenantDetails details);

	/// <summary>
	/// These capability flags depend only on the builder type: B2C builders allow sign-out and
	/// require a license but have no profile picture.
	/// </summary>
	public bool SupportsProfilePicture => this is not B2CTenantUriBuilder;
	public bool SupportsSignout => this is B2CTenantUriBuilder;
	public bool RequiresLicense => this is B2CTenantUriBuilder;
}

/// <summary>
/// A URI builder for Azure B2C style tenants.
/// </summary>
public class B2CTenantUriBuilder : ITenantUriBuilder
{
	/// <summary>
	/// The 'randomized' name of the tenant.
	/// </summary>
	public readonly string TenantName;

	/// <summary>
	/// The full name of the policy, as registered in Azure B2C.
	/// </summary>
	public readonly string PolicyName;

	/// <summary>
	/// Construct a URI builder for Azure B2C style tenants.
	/// </summary>
	public B2CTenantUriBuilder(string tenantName, string policyName)
	{
		TenantName = tenantName;
		PolicyName = policyName;
	}

	/// <summary>
	/// Construct a URI used to do a login/registration redirect to determine the user's identity.
	/// See: https://learn.microsoft.com/en-us/azure/active-directory-b2c/authorization-code-flow?pivots=b2c-custom-policy#1-get-an-id-token-and-authorization-code-from-acquire-endpoint
	/// </summary>
	public string BuildAuthorizeUri(TenantDetails details)
	{
		return "https://" + TenantName + ".b2clogin.com/" + TenantName + ".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/authorize";
	}

	/// <summary>
	/// Construct a URI used to retrieve an access token.
	/// </summary>
	public string BuildTokenUri(TenantDetails details)
	{
		return "https://" + TenantName + ".b2clogin.com/" + TenantName + ".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/token";
	}

	/// <summary>
	/// Construct a URI used to log out of a tenant's accounts in browser.
	/// See: https://learn.microsoft.com/en-us/azure/active-directory-b2c/user-flow-overview#sign-in--sign-out
	/// </summary>
	public string BuildSignoutUri(TenantDetails details)
	{
		// The sign-out URI is the only one that uses details, and it needs the client ID for the
		// query.
		return "https://" + TenantName + ".b2clogin.com/" + TenantName + ".onmicrosoft.com/" + PolicyName + "/oauth2/v2.0/logout?client_id=" + details.ClientId;
	}

	/// <summary>
	/// These scopes will be requested during an 'authorize' or 'token' web request.
	/// </summary>
	public string BuildTokenScopes(TenantDetails details)
	{
		return "openid offline_access "
			+ details.ClientId; // In Azure B2C, the client ID is also the OAuth API ID; it's always the last scope.
	}
}

/// <summary>
/// A static mapping of names to tenant configs.
/// </summary>
public static class TenantConfigs
{
	public static readonly TenantDetails BelvaToDev = new TenantDetails("ExampleDev", "Example Dev", "YOUR_DEV_GUID_1", "YOUR_DEV_GUID_2", new B2CTenantUriBuilder("exampledevb2c", "B2C_1A_EXAMPLE_SUSI"));
	public static readonly TenantDetails BelvaToProd = new TenantDetails("ExampleProd", "Example", "YOUR_PROD_GUID_1", "YOUR_PROD_GUID_2", new B2CTenantUriBuilder("exampleb2c", "B2C_1A_EXAMPLE_SUSI"));
}

#if false // copies of PrefabDefinition(s) and PrefabDefinitionsController (those are built)
/// <summary>
/// A readonly representation of evolved <see cref="PrefabDefinitionCreateData"/>.
/// </summary>
public class PrefabDefinition : TELSANIA.Resources.ResourceData
{
	public readonly PrefabDefinitionCreateData PrefabData;

	public event Action<PrefabDefinition> OnRemoved;

	public override string SelectableType => "Resource Prefab";

	public PrefabDefinition() { }

	public PrefabDefinition(PrefabDefinitionCreateData prefabData)
	{
		PrefabData = prefabData;
		Guid = prefabData.GUID;
		Name = prefabData.DisplayName;
		Group = TELSANIA.Resources.ProgrammeResourceGroup.Prefabs.ToStringCached();
	}

	public void Remove() => OnRemoved?.Invoke(this);
}

public class PrefabDefinitions : IPrefabDefinitions
{
	public EventfulList<PrefabDefinition> Prefabs { get; } = new EventfulList<PrefabDefinition>();
	private readonly Dictionary<string, PrefabDefinition> GuidToDefinition = new Dictionary<string, PrefabDefinition>();

	public PrefabDefinitions()
	{
		Prefabs.AddEvents(OnPrefabAdded, (remove) =>
		{
			// Removing one of two entries that share a GUID drops the lookup entry even though the
			// other entry is still in the list.
			GuidToDefinition.Remove(remove.Guid);
		});
	}

	private void OnPrefabAdded(PrefabDefinition add)
	{
		// A duplicate GUID is logged, but the new definition replaces the old one in the lookup.
		if (GuidToDefinition.TryGetValue(add.Guid, out PrefabDefinition other))
		{
			Debug.LogError($"Multiple prefab definitions have been registered with the same GUID:\n- GUID: {add.Guid}\n- Old Prefab: {other.Name}\n- New Prefab: {add.Name}");
		}

		GuidToDefinition[add.Guid] = add;
	}

	public bool TryGetDefinition(string guid, out PrefabDefinition definition) => GuidToDefinition.TryGetValue(guid, out definition);
}

public class PrefabDefinitionsController : IDisposable
{
	public readonly IPrefabDefinitions PrefabDefinitions;
	public readonly IEventSourcingApi EventSourcingApi;

	public PrefabDefinitionsController(IPrefabDefinitions prefabDefinitions, IEventSourcingApi eventSourcingApi)
	{
		this.PrefabDefinitions = prefabDefinitions;
		this.EventSourcingApi = eventSourcingApi;

		EventSourcingApi.Callbacks.Add<PrefabDefinitionCreateData>(OnPrefabDefinitionCreated);
		EventSourcingApi.Callbacks.Add<PrefabDefinitionDeleteData>(OnPrefabDefinitionDeleted);

		// Callbacks are registered before replay so that the replayed events for "prefab-def"
		// reach them.
		EventSourcingApi.PlayCurrentForObjectType("prefab-def");
	}

	public void Dispose()
	{
		EventSourcingApi.Callbacks.Remove<PrefabDefinitionCreateData>();
		EventSourcingApi.Callbacks.Remove<PrefabDefinitionDeleteData>();
	}

	private void OnPrefabDefinitionCreated(IEvent<PrefabDefinitionCreateData> iEvent)
	{
		PrefabDefinitionCreateData data = iEvent.Data;
		PrefabDefinitions.Prefabs.Add(new PrefabDefinition(data));
	}

	private void OnPrefabDefinitionDeleted(IEvent<PrefabDefinitionDeleteData> iEvent)
	{
		// Delete events whose Deleted flag is false are ignored.
		if (!iEvent.Data.Deleted)
		{
			return;
		}

		string targetGuid = iEvent.ObjectId;
		// Scans backwards so RemoveAt leaves the indices still to be visited unchanged. Only the
		// first match from the end is removed.
		for (int i = PrefabDefinitions.Prefabs.Count - 1; i >= 0; i--)
		{
			PrefabDefinition definition = PrefabDefinitions.Prefabs[i];
			if (definition.Guid == targetGuid)
			{
				definition.Remove();
				PrefabDefinitions.Prefabs.RemoveAt(i);
				return;
			}
		}
	}
}
#endif

[Serializable]
public class FileModificationRegistry
{
	[JsonProperty]
	public int[] LastModifiedIndices;

	[JsonProperty]
	public string[] Paths;


	[JsonIgnore]
	private Dictionary<string, int> _pathToVersion = null;

	public Dictionary<string, int> PathToVersion
	{
		get
		{
			Initialize();
			return _pathToVersion;
		}
	}


	[JsonIgnore]
	private int _currentVersion = 0;

	public int CurrentVersion
	{
		get
		{
			Initialize();
			return _currentVersion;
		}
	}


	private void Initialize()
	{
		if (_pathToVersion != null)
		{
			return;
		}


		_pathToVersion = new Dictionary<string, int>();
		if (Paths != null && LastModifiedIndices != null)
		{
			// Example: 5 paths and 3 indices give Count 3, so only the first three pairs are read.
			int Count = Mathf.Min(Paths.Length, LastModifiedIndices.Length);
			for (int i = 0; i < Count; i++)
			{
				// Add throws on a duplicate path, so a manifest must not repeat a path. With
				// arrays of unequal length, the extra tail of the longer one is ignored.
				_pathToVersion.Add(Paths[i], LastModifiedIndices[i]);
			}

			if (Count > 0)
			{
				// The last entry is taken as the current version because ToJsonString writes
				// entries sorted by ascending version. A hand-edited manifest that is not sorted
				// would yield a lower current version.
				_currentVersion = LastModifiedIndices[Count - 1];
			}
		}
	}

	public void TrackPaths(IEnumerable<string> paths)
	{
		var pathToVersion = PathToVersion;

		foreach (string path in paths)
		{
			// Paths are stamped with the current version without bumping it, so they count as
			// unchanged relative to anything already at that version.
			pathToVersion[path] = _currentVersion;
		}
	}

	public void SetPathModified(string path)
	{
		var pathToVersion = PathToVersion;
		// Each call bumps the version first, so the modified path is always strictly newer than
		// every earlier entry. Example: current version 7 gives the path 8.
		_currentVersion++;
		pathToVersion[path] = _currentVersion;
	}

	public void SetPathModified(string path, int version)
	{
		var pathToVersion = PathToVersion;
		// The current version only moves forward, so an explicit older version never lowers it.
		// Example: current 9 with version 4 leaves current at 9 and stores 4 for the path.
		if (_currentVersion < version)
		{
			_currentVersion = version;
		}

		pathToVersion[path] = version;
	}

	public int this[string path]
	{
		// A path that is not tracked reads as -1, below any stored version, so any tracked cloud
		// entry counts as newer than an untracked local one.
		get => PathToVersion.TryGetValue(path, out var version) ? version : -1;
		set => PathToVersion[path] = value;
	}

	/// <summary>
	/// Returns false when the path is absent from this registry, so files unknown to the cloud
	/// manifest are never reported as modified.
	/// </summary>
	public bool WasPathModifiedSince(string path, int version)
	{
		return PathToVersion.TryGetValue(path, out int pathVersion)
			&& pathVersion > version;
	}


	public static void Download(string bucketKey, string fileName, Action<FileModificationRegistry> onDownloadComplete)
	{
		string localPath = GetPath(bucketKey, fileName);
		// The old local copy is deleted first so that Load in OnComplete reads only the freshly
		// downloaded file.
		FileUtilities.TryDeleteFile((LorsaniaPath)localPath);

		DownloadFileTwoLegged request = new DownloadFileTwoLegged(localPath, bucketKey, fileName);
		request.MakeRequest(OnComplete, OnError, OnEmpty);

		// Every outcome invokes the callback exactly once; failures pass null, which callers treat
		// as "no cloud manifest".
		void OnComplete()
		{
			FileModificationRegistry cloudAssets = Load(localPath);
			onDownloadComplete.Invoke(cloudAssets);
		}

		void OnError(ApiError error)
		{
			Debug.LogError(error.Error);
			onDownloadComplete.Invoke(null);
		}

		void OnEmpty(ApiEmptyResponse response)
		{
			onDownloadComplete.Invoke(null);
		}
	}

	public static FileModificationRegistry Load(string filePath)
	{
		string json = FileUtilities.ReadAllText((LorsaniaPath)filePath);
		return JsonUtility.FromJson<FileModificationRegistry>(json);
	}


	public static string GetPath(string bucketKey, string fileName) => LorsaniaFolders.PreppedAssetsFolder + bucketKey + "/" + fileName;

	public void Upload(string bucketKey, string fileName, Action onComplete)
	{
		string json = ToJsonString();
		byte[] data = Encoding.UTF8.GetBytes(json);

		UploadDataTwoLegged request = new UploadDataTwoLegged(data, bucketKey, fileName);
		// Errors and empty responses still invoke onComplete, so callers continue even though the
		// upload did not succeed.
		request.MakeRequest(onComplete, (ApiError error) =>
		{
			Debug.LogError(error);
			onComplete.Invoke();
		}, (ApiEmptyResponse error) =>
		{
			Debug.LogError(error);
			onComplete.Invoke();
		});
	}

	public void Save(string filePath)
	{
		FileUtilities.CreateDirectoryForFile(filePath);
		string result = ToJsonString();
		FileUtilities.WriteAllText((LorsaniaPath)filePath, result);
	}


	public virtual string ToJsonString()
	{
		// Arrays are rebuilt only if the dictionary was ever materialised; otherwise the loaded
		// arrays serialize unchanged.
		if (_pathToVersion != null)
		{
			Paths = new string[_pathToVersion.Count];
			LastModifiedIndices = new int[_pathToVersion.Count];
			_pathToVersion.Keys.CopyTo(Paths, 0);
			_pathToVersion.Values.CopyTo(LastModifiedIndices, 0);
			// Array.Sort with two arrays reorders Paths in step with LastModifiedIndices, so the
			// saved manifest lists entries in ascending version order. Initialize relies on this,
			// taking the last index as the current version.
			Array.Sort(LastModifiedIndices, Paths); // The second parameter instructs sorting of both arrays
		}

		return JsonUtility.ToJson(this);
	}

	public void DeleteFile(string bucketKey, string fileName) => FileUtilities.TryDeleteFile((LorsaniaPath)GetPath(bucketKey, fileName));
}

public class ResourceDataModificationRegistry : IResourceDataModificationRegistry, IEnumerator
{
	public enum State
	{
		NotInitialized,
		Initializing,
		Initialized
	}

	public const string BucketKey = "vb_resources_manifest";
	public const string CloudFileName = "manifest.json";
	public const string LocalFileName = "local_manifest.json";


	public readonly ICoroutineRunner CoroutineRunner;
	public State CurrentState { get; private set; } = State.NotInitialized;

	/// <summary>
	/// Prefers cloud paths once the cloud manifest is loaded, and falls back to the local manifest
	/// before that or when the download failed.
	/// </summary>
	public IReadOnlyCollection<string> Paths
	{
		get
		{
			IReadOnlyCollection<string> cloudPaths = _cloudModificationRegistry?.PathToVersion.Keys;
			if (cloudPaths != null)
			{
				return cloudPaths;
			}

			InitializeLocal();
			return _localModificationRegistry.PathToVersion.Keys;
		}
	}


	public FileModificationRegistry _cloudModificationRegistry = null;
	public FileModificationRegistry _localModificationRegistry = null;
	private Action _onInitialized = null;


	public ResourceDataModificationRegistry(ICoroutineRunner coroutineRunner)
	{
		this.CoroutineRunner = coroutineRunner;
	}

	private void InitializeLocal()
	{
		if (_localModificationRegistry == null)
		{
			string localPath = FileModificationRegistry.GetPath(BucketKey, LocalFileName);

			if (FileUtilities.Exists((LorsaniaPath)localPath))
			{
				_localModificationRegistry = FileModificationRegistry.Load(localPath);
			}

			if (_localModificationRegistry == null)
			{
				_localModificationRegistry = new FileModificationRegistry();
			}
		}
	}

	public void ClearCache()
	{
		_cloudModificationRegistry?.DeleteFile(BucketKey, CloudFileName);
		_cloudModificationRegistry = null;

		_localModificationRegistry?.DeleteFile(BucketKey, LocalFileName);
		_localModificationRegistry = null;
		CurrentState = State.NotInitialized;
	}

	public bool Initialize(Action onInitialized = null)
	{
		switch (CurrentState)
		{
			case State.NotInitialized:
				// The state is set before the download starts, so calls made in the meantime only
				// queue their callbacks instead of starting a second download.
				CurrentState = State.Initializing;
				_onInitialized += onInitialized;
				InitializeLocal();

				FileModificationRegistry.Download(BucketKey, CloudFileName, (FileModificationRegistry registry) =>
				{
					// A null registry (failed download) still reaches Initialized;
					// IsModifiedInCloud then always answers false.
					_cloudModificationRegistry = registry;
					CurrentState = State.Initialized;
					// The delegate is taken and cleared before it is invoked, so callbacks run
					// once and a callback re-entering Initialize finds no stale queue.
					CommonUtilities.Nullify(ref _onInitialized)?.Invoke();
				});

				return false;

			case State.Initializing:
				_onInitialized += onInitialized;
				return false;

			case State.Initialized:
				onInitialized?.Invoke();
				return true;

			default:
				throw Unhandled.GetUnhandledException(CurrentState);
		}
	}

	public static string GetLocalPath(string bucketKey, string name) => bucketKey + "/" + name;

	public bool IsModifiedInCloud(string bucketKey, string name)
	{
		if (_cloudModificationRegistry == null)
		{
			if (CurrentState != State.Initialized)
			{
				Debug.LogWarning($"{nameof(IsModifiedInCloud)} should not be called before the registry is initialized.");
			}

			return false;
		}

		string fullName = GetLocalPath(bucketKey, name);
		// An untracked local file reads as -1, so any cloud entry for it counts as modified.
		int localVersion = _localModificationRegistry[fullName];
		return _cloudModificationRegistry.WasPathModifiedSince(fullName, localVersion);
	}

	public bool DeleteLocalIfModifiedInCloud(string bucketKey, string objectKey)
	{
		// The asset path is resolved before the check, because only the local path is needed for
		// the delete that follows.
		TELSANIA.Resources.ResourceDataLoader.GetAssetPath(bucketKey, objectKey, out var _, out var localPath);
		if (!IsModifiedInCloud(bucketKey, objectKey))
		{
			return false;
		}

		TELSANIA.Resources.ResourceDataLoader.Delete(localPath);
		string localFullName = GetLocalPath(bucketKey, objectKey);
		// -1 marks the file as absent locally, so the next cloud check reports it as modified and
		// it is fetched again.
		_localModificationRegistry[localFullName] = -1;

		StartDelayedSave();
		return true;
	}

	public bool DeleteLocal(string path)
	{
		TELSANIA.Resources.ResourceDataLoader.Delete(LorsaniaFolders.PreppedAssetsFolder + path);
		_localModificationRegistry[path] = -1;
		StartDelayedSave();
		return true;
	}

	public void OnFileDownloaded(string bucketKey, string name)
	{
		if (_cloudModificationRegistry == null)
		{
			if (CurrentState != State.Initialized)
			{
				Debug.LogWarning($"{nameof(OnFileDownloaded)} should not be called before the registry is initialized.");
			}

			return;
		}

		string fullName = GetLocalPath(bucketKey, name);
		// The local version is copied from the cloud; if the cloud lacks the path this stores -1.
		_localModificationRegistry[fullName] = _cloudModificationRegistry[fullName];
		StartDelayedSave();
	}

	private double _lastModificationTime = 0;
	private UnityEngine.Coroutine _delayedSaveRoutine = null;

	/// <summary>
	/// Debounce: each modification pushes the save back, and only one coroutine runs at a time.
	/// Without a coroutine runner nothing is saved.
	/// </summary>
	private void StartDelayedSave()
	{
		_lastModificationTime = Time.timeAsDouble;
		if (CoroutineRunner != null && _delayedSaveRoutine == null)
		{
			_delayedSaveRoutine = CoroutineRunner.StartCoroutine(DelayedSave(0.5f));
		}
	}

	private IEnumerator DelayedSave(double delay)
	{
		// The wait is 0.5 s after the last modification, not the first, so a burst of changes
		// produces one write.
		while (Time.timeAsDouble - _lastModificationTime < delay)
		{
			yield return null;
		}

		_delayedSaveRoutine = null;
		string path = FileModificationRegistry.GetPath(BucketKey, LocalFileName);
		_localModificationRegistry?.Save(path);
	}

	/// <summary>
	/// Lets the registry be yielded from a coroutine: it keeps waiting while Initialize reports not
	/// yet done. The first MoveNext starts initialization.
	/// </summary>
	bool IEnumerator.MoveNext() => !Initialize(null);

	void IEnumerator.Reset() { }

	object IEnumerator.Current => null;
}

#if false // copies of FileLibrary, FileLibraryItem(State) and FileLibrarian (those are built)
[Serializable]
public class FileLibrary<TItem> where TItem : FileLibraryItem, new()
{
	[JsonProperty("files")]
	private TItem[] _files;

	[JsonIgnore]
	private Dictionary<string, TItem> _pathToFile = null;

	[JsonIgnore]
	public Dictionary<string, TItem> PathToFile
	{
		get
		{
			Deserialize();
			return _pathToFile;
		}
	}


	private void Deserialize()
	{
		if (_pathToFile != null)
		{
			return;
		}

		_pathToFile = new Dictionary<string, TItem>();
		if (_files == null)
		{
			return;
		}

		for (int i = 0; i < _files.Length; i++)
		{
			TItem file = _files[i];
			// Items with an empty path are dropped. A repeated path keeps the last item.
			if (!string.IsNullOrEmpty(file.Path))
			{
				_pathToFile[file.Path] = file;
			}
		}
	}

	public bool TryGet(string path, out TItem item)
	{
		Deserialize();
		return _pathToFile.TryGetValue(path, out item);
	}

	public TItem GetOrCreate(string path)
	{
		Deserialize();
		if (_pathToFile.TryGetValue(path, out TItem item))
		{
			return item;
		}

		item = new TItem { Path = path };
		_pathToFile.Add(path, item);
		return item;
	}

	public bool Remove(string path)
	{
		Deserialize();
		return _pathToFile.Remove(path);
	}


	public string ToJson()
	{
		if (_pathToFile != null)
		{
			// The array is reused when the size matches; CopyTo then overwrites every slot.
			if (this._files == null || this._files.Length != _pathToFile.Count)
			{
				this._files = new TItem[_pathToFile.Count];
			}

			this._pathToFile.Values.CopyTo(_files, 0);

			// Sorting by ordinal path keeps the written file stable between saves.
			Array.Sort(_files);
		}

		return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });
	}

	public static FileLibrary<TItem> FromJson(string json)
	{
		try
		{
			return JsonConvert.DeserializeObject<FileLibrary<TItem>>(json);
		}
		catch (Exception e)
		{
			IDebug.LogException(e);
			return null;
		}
	}
}

[Serializable]
public class FileLibraryItem : IComparable<FileLibraryItem>
{
	[JsonProperty("path")]
	public string Path;

	[JsonProperty("date")]
	public DateTime DateModified;

	public virtual int CompareTo(FileLibraryItem other)
	{
		return string.CompareOrdinal(this.Path, other.Path);
	}
}

public readonly struct FileLibraryItemState<TItem> where TItem : FileLibraryItem, new()
{
	public readonly TItem Item;
	public readonly string AbsolutePath;
	public readonly bool IsOutOfDate;

	public FileLibraryItemState(TItem item, string absolutePath, bool isOutOfDate)
	{
		this.Item = item;
		this.AbsolutePath = absolutePath;
		this.IsOutOfDate = isOutOfDate;
	}

	public void ApplyDateModifiedToFile()
	{
		FileUtilities.SetLastWriteTimeUtc((LorsaniaPath)AbsolutePath, Item.DateModified);
	}
}

public class FileLibrarian<TItem> where TItem : FileLibraryItem, new()
{
	public readonly FileLibrary<TItem> Library;
	public readonly string Path;
	public readonly string Directory;

	public FileLibrarian(FileLibrary<TItem> library, string path)
	{
		this.Library = library;
		this.Path = path;
		this.Directory = System.IO.Path.GetDirectoryName(path);
	}


	public static FileLibrarian<TItem> ReadLibraryFile(string path)
	{
		FileLibrary<TItem> library = FileLibrary<TItem>.FromJson(FileUtilities.ReadAllText((LorsaniaPath)path));
		if (library == null)
		{
			library = new FileLibrary<TItem>();
		}

		return new FileLibrarian<TItem>(library, path);
	}

	public void WriteLibraryFile()
	{
		FileUtilities.WriteAllText((LorsaniaPath)Path, Library.ToJson());
	}

	public string GetAbsolutePath(string relativePath)
	{
		return System.IO.Path.Combine(Directory, relativePath);
	}

	public bool TryGetState(string relativePath, out FileLibraryItemState<TItem> state)
	{
		if (!Library.TryGet(relativePath, out var file))
		{
			state = default;
			return false;
		}

		state = CreateState(file);
		return true;
	}

	public FileLibraryItemState<TItem> GetState(string relativePath)
	{
		TItem file = Library.GetOrCreate(relativePath);
		return CreateState(file);
	}

	private FileLibraryItemState<TItem> CreateState(TItem file)
	{
		string absolutePath = GetAbsolutePath(file.Path);

		DateTime lastWriteTimeUtc = FileUtilities.GetLastWriteTimeUtc((LorsaniaPath)absolutePath);
		// A file on disk older than the recorded date counts as out of date, including a missing
		// file whose reported write time is minimal.
		bool isOutOfDate = lastWriteTimeUtc < file.DateModified;

		return new FileLibraryItemState<TItem>(file, absolutePath, isOutOfDate);
	}

	public void OnFileModified(TItem file, bool writeLibraryFile = true)
	{
		string absolutePath = GetAbsolutePath(file.Path);

		// The recorded date and the file's write time are set to the same value, so CreateState
		// will not report the file as out of date right afterwards.
		file.DateModified = DateTime.UtcNow;
		FileUtilities.SetLastWriteTimeUtc((LorsaniaPath)absolutePath, file.DateModified);
		Library.PathToFile[file.Path] = file;
		if (writeLibraryFile)
		{
			WriteLibraryFile();
		}
	}
}
#endif

public class UnityDebug : IDebug, IDisposable
{
	public UnityDebug()
	{
		IDebug.Instance = this;
	}

	public void Dispose()
	{
		IDebug.Instance = null;
	}


	void IDebug.AssertInternal(bool condition, string message) { }
	void IDebug.LogInternal(object message) => UnityEngine.Debug.Log(message);
	void IDebug.LogWarningInternal(object message) => UnityEngine.Debug.LogWarning(message);
	void IDebug.LogErrorInternal(object message) => UnityEngine.Debug.LogError(message);
	void IDebug.LogExceptionInternal(Exception exception) => UnityEngine.Debug.LogException(exception);
}


namespace TELSANIA.Resources
{
	public readonly struct ResourceAssetDownload
	{
		public readonly string FilePath;
		public readonly Action OnSuccess;
		public readonly Action<object> OnFailure;

		public ResourceAssetDownload(string filePath, Action onSuccess, Action<object> onFailure)
		{
			this.FilePath = filePath;
			this.OnSuccess = onSuccess;
			this.OnFailure = onFailure;
		}

		public void Download(string signedUrl)
		{
			var downloadRequest = new DownloadSignedFile(FilePath, signedUrl);
			downloadRequest.MakeRequest(OnSuccess, OnError, OnEmpty);
		}

		private void OnError(ApiError error)
		{
			OnFailure(error);
		}

		private void OnEmpty(ApiEmptyResponse empty)
		{
			OnFailure(empty);
		}
	}

	public readonly struct ResourceAssetDownloadBatch
	{
		public readonly string BucketKey;
		public readonly List<string> ObjectKeys;
		public readonly List<ResourceAssetDownload> Downloads;

		public ResourceAssetDownloadBatch(string bucketKey)
		{
			// Assigning default first is required before the readonly fields of a struct can be
			// set in its constructor.
			this = default;
			this.BucketKey = bucketKey;
			this.ObjectKeys = new();
			this.Downloads = new();
		}

		public void Download()
		{
			if (ObjectKeys.IsNullOrEmpty())
			{
				return;
			}

			var signedUrlRequest = new SignedDownloadBatch(BucketKey, ObjectKeys);
			signedUrlRequest.MakeRequest(OnRetrievedUrls, OnFailed, OnFailed);
		}

		private void OnRetrievedUrls(SignedDownloadBatch.ResultSet resultSet)
		{
			if (resultSet != null && !resultSet.results.IsNullOrEmpty())
			{
				foreach (var kvp in resultSet.results)
				{
					string objectKey = kvp.Key;
					var result = kvp.Value;
					string url = result.url;

					// ObjectKeys and Downloads are parallel lists; removing the same index from
					// both keeps them aligned.
					int index = ObjectKeys.IndexOf(objectKey);
					if (result.IsComplete && !string.IsNullOrEmpty(url) && index != -1)
					{
						ObjectKeys.RemoveAt(index);
						var download = Downloads.RemoveAtGet(index);
						download.Download(url);
					}
				}
			}

			// Whatever is still left in Downloads had no usable URL and is reported as failed with
			// null.
			HandleFailedDownloads();
		}

		private void OnFailed(object _)
		{
			HandleFailedDownloads();
		}

		private void HandleFailedDownloads()
		{
			foreach (var download in Downloads)
			{
				download.OnFailure?.Invoke(null);
			}
		}
	}

	public class ResourceDataAndThumbnail
	{
		public string bucketKey;
		public string objectKey;
		public ResourceData data;
		public ResourceThumbnail thumbnail;
	}
}
