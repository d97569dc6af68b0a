/*
 * Builds a GUID-keyed index of resources by merging the current programme's resource entries, the
 * prefab definitions and the resource library's items. Programme, resource and prefab-collection
 * events only mark the cache OutOfDate and queue a deferred GatherResources through DelayCall. A
 * rebuild runs synchronously up to the library step and finishes inside
 * ResourceLibrary.OnInitialized, which sets UpToDate and then fires waiting callbacks and
 * OnGatheredResources. A version counter makes callbacks from superseded rebuilds do nothing, and
 * TryGetResource returns null until the state is UpToDate.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

namespace TELSANIA.Resources
{
	public class ResourceCache : IDisposable, IResourceCache
	{
		public readonly IProgrammeDataEventController ProgrammeDataEventController;
		public readonly IResourceLibrary ResourceLibrary;
		public readonly IPrefabDefinitions PrefabDefinitions;
		public readonly IPrefabThumbnails PrefabThumbnails;
		
		/// <summary>
		/// Starts OutOfDate, so lookups fail until the first rebuild completes.
		/// </summary>
		public ResourceCache.State CurrentState { get; private set; } = ResourceCache.State.OutOfDate;
		
		public event Action OnGatheredResources = () => { };
		/// <summary>
		/// Collects callbacks passed to GatherResources while a rebuild is pending or running; they
		/// are invoked and cleared when it completes.
		/// </summary>
		private readonly OnceOffAction OnGatheringComplete = new();
		
		/// <summary>
		/// Incremented by each rebuild; a library callback compares its captured copy against this
		/// to tell whether it is still the latest.
		/// </summary>
		private int _version;
		public Dictionary<string, Resource>.ValueCollection.Enumerator GetEnumerator() => ResourceDataGuidToResource.Values.GetEnumerator();
		
		private readonly Dictionary<string, ResourceCache.Resource> ResourceDataGuidToResource = new();
		
		public ResourceCache(
			IProgrammeDataEventController programmeDataEventController, 
			IResourceLibrary resourceLibrary, 
			IPrefabDefinitions prefabDefinitions, 
			IPrefabThumbnails prefabThumbnails)
		{
			ProgrammeDataEventController = programmeDataEventController;
			ResourceLibrary = resourceLibrary;
			PrefabDefinitions = prefabDefinitions;
			PrefabThumbnails = prefabThumbnails;
			ProgrammeDataEventController.OnProgrammeCreated += OnProgrammeChanged;
			ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemoved;
			ProgrammeDataEventController.OnResourceCreated += OnResourceChanged;
			ProgrammeDataEventController.OnResourceUpdated += OnResourceChanged;
			ProgrammeDataEventController.OnResourceRemoved += OnResourceChanged;
			PrefabDefinitions.Prefabs.OnCollectionModified += DelayedGatherResources;
			// The library is initialized once here, and each rebuild finishes in its OnInitialized
			// callback.
			ResourceLibrary.Initialize();
		}
		
		public void Dispose()
		{
			ProgrammeDataEventController.OnProgrammeCreated -= OnProgrammeChanged;
			ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemoved;
			ProgrammeDataEventController.OnResourceCreated -= OnResourceChanged;
			ProgrammeDataEventController.OnResourceUpdated -= OnResourceChanged;
			ProgrammeDataEventController.OnResourceRemoved -= OnResourceChanged;
			PrefabDefinitions.Prefabs.OnCollectionModified -= DelayedGatherResources;
		}
		
		private void OnProgrammeRemoved(Programme a, bool _) => DelayedGatherResources();
		private void OnProgrammeChanged(Programme a) => DelayedGatherResources();
		private void OnResourceChanged(ProgrammeResource a) => DelayedGatherResources();

		public void AssertIsUpToDate()
		{
			if (CurrentState != State.UpToDate)
			{
				Debug.LogError($"{nameof(ResourceCache)} is not up to date");
			}
		}

		public void DelayedGatherResources()
		{
			// Setting OutOfDate first makes TryGetResource return null at once. It also makes the
			// queued GatherResources start a fresh rebuild, even while an earlier one is still
			// Updating.
			CurrentState = ResourceCache.State.OutOfDate;
			DelayCall.AddUnique(GatherResources);
		}

		public void GatherResources()
		{
			GatherResources(null);
		}
		
		public void GatherResources(Action onComplete)
		{
			// OutOfDate queues the callback and falls through to a rebuild. Updating only queues
			// it for the rebuild already running, and UpToDate invokes it immediately. An
			// unexpected state is logged and still rebuilds.
			switch (CurrentState)
			{
				case State.OutOfDate:
					if (onComplete != null) OnGatheringComplete.AddUnique(onComplete);
					break;
				case State.Updating:
					if (onComplete != null) OnGatheringComplete.AddUnique(onComplete);
					return;
				case State.UpToDate:
					onComplete?.Invoke();
					return;
				default:
					UtilityLogger.LogUnhandled(CurrentState);
					break;
			}
			
			CurrentState = State.Updating;
			
			int version = ++_version;
			
			// The map is emptied and refilled in place, so until the callback runs it holds only
			// programme and prefab entries; TryGetResource hides this partial map because the
			// state is Updating.
			ResourceDataGuidToResource.Clear();
			
			List<ProgrammeResource> resources = ProgrammeDataEventController.CurrentProgramme?.Resources;
			
			if (resources != null)
			{
				for (int i = 0; i < resources.Count; i++)
				{
					ProgrammeResource progressResource = resources[i];
					string guid = progressResource.Guid;
					
					// Programme entries without a GUID are skipped and appear under no key.
					if (string.IsNullOrEmpty(guid))
					{
						continue;
					}
					
					Resource resourceData = GetOrCreateResource(guid);
					resourceData.ProgrammeResources.Add(progressResource);
				}
			}
			
			foreach (PrefabDefinition prefab in PrefabDefinitions.Prefabs)
			{
				Resource resourceData = GetOrCreateResource(prefab.Guid);
				resourceData.SetData(prefab);
				
				// A prefab thumbnail is fetched only when the entry has none yet. Because
				// SetThumbnail keeps the first value, it takes precedence over the library
				// thumbnail set in the callback.
				if (resourceData.Thumbnail == null)
				{
					resourceData.SetThumbnail(PrefabThumbnails.GetThumbnail(prefab));
				}
			}
			
			ResourceLibrary.OnInitialized(() =>
			{
				// Example: a second rebuild that starts before the first callback runs raises
				// _version to 2, so the first callback, holding 1, returns without touching the
				// map.
				if (version != _version)
				{
					return;
				}
				
				foreach (ResourceData resourceData in ResourceLibrary.AllItems)
				{
					// Library items merge into entries already created for the same GUID. Since
					// SetData keeps the first data, a library item sharing a prefab's GUID only
					// triggers the duplicate warning.
					Resource resource = GetOrCreateResource(resourceData.Guid);
					resource.SetData(resourceData);
					resource.SetThumbnail(new ResourceThumbnail(ResourceLibrary, resourceData));
				}
				
				// The state is set before the callbacks so that TryGetResource works inside them
				// and inside OnGatheredResources handlers.
				CurrentState = State.UpToDate;
				OnGatheringComplete.InvokeAndClear();
				OnGatheredResources();
			});
		}

		/// <summary>
		/// Public and creating on demand, so entries added by callers last only until the next
		/// rebuild clears the map.
		/// </summary>
		public Resource GetOrCreateResource(string guid)
		{
			if (!ResourceDataGuidToResource.TryGetValue(guid, out Resource resource))
			{
				ResourceDataGuidToResource.Add(guid, resource = new Resource());
			}
			
			return resource;
		}
		
		public ResourceCache.Resource TryGetResource(string guid)
		{
			// Returns null for an empty GUID, for an unknown GUID, and whenever the cache is not
			// UpToDate, including mid-rebuild.
			if (string.IsNullOrEmpty(guid) || CurrentState != State.UpToDate)
			{
				return null;
			}
			
			ResourceDataGuidToResource.TryGetValue(guid, out ResourceCache.Resource resource);
			return resource;
		}

		/// <summary>
		/// One GUID's merged entry: every programme reference to it, the first ResourceData and
		/// thumbnail assigned, and bucket/object keys set only through SetBucketObject.
		/// </summary>
		public class Resource
		{
			public ResourceData Data { get; private set; }
			public string BucketKey;
			public string ObjectKey;
			
			/// <summary>
			/// Static across all entries, so each duplicated GUID is warned about once for as long
			/// as the set lives, not once per rebuild.
			/// </summary>
			private static HashSet<string> _warnedAboutDuplicateGUIDs;
			public readonly List<ProgrammeResource> ProgrammeResources = new();
			public IThumbnail Thumbnail { get; private set; }

			public void SetData(ResourceData data)
			{
				if (Data != null)
				{
					_warnedAboutDuplicateGUIDs ??= new HashSet<string>();
					if (_warnedAboutDuplicateGUIDs.Add(Data.Guid))
					{
						Debug.LogWarning($"Multiple resources have the same GUID: {Data.Guid}\n- Resource A: {Data.Name}\n- Resource B: {data.Name}");
					}
					
					return;
				}
				
				Data = data;
			}
			
			public void SetThumbnail(IThumbnail thumbnail)
			{
				if (Thumbnail != null)
				{
					return;
				}
				
				Thumbnail = thumbnail;
			}
			
			public void SetBucketObject(string bucketKey, string objectKey)
			{
				// The pair is replaced only while either key is empty, so the first complete pair
				// sticks; after ("b","o"), a later ("c","p") is ignored.
				if (string.IsNullOrEmpty(BucketKey) || string.IsNullOrEmpty(ObjectKey))
				{
					BucketKey = bucketKey;
					ObjectKey = objectKey;
				}
			}
		}
		
		public enum State
		{
			OutOfDate,
			Updating,
			UpToDate,
		}
	}
}
