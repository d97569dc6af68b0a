/*
 * Keeps the shared material collection in step with the material library, loaded project objects
 * and event-sourced material events. Create and Delete only send events, and the collection
 * changes only when OnCreateMaterial or OnDeleteMaterial receives them, which needs
 * RegisterEventCallbacks to have run. A create event whose source material is unknown is held
 * until a project object using that source loads, and held events are dropped once every project
 * object has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialDatasController : IDisposable, IMaterialDatasController
{
	public readonly IMaterialDatas MaterialDatas;
	public readonly IMaterialLibrary MaterialLibrary;
	public readonly IProjectObjectController ProjectObjectController;
	public readonly IProjectObjectManager ProjectObjectManager;
	public readonly IEventSourcingApi EventSourcingApi;
	public readonly ISelection Selection;

	/// <summary>
	/// Guid of the last material sent through Create. When ApplyCreateMaterial handles that guid,
	/// it selects the material and clears this field. A later Create overwrites it.
	/// </summary>
	private string _newlyCreatedMaterialGuid;

	public event Action<MaterialData> OnSendDelete;

	/// <summary>
	/// Create events held while project objects are still loading and their source material is
	/// missing, keyed by that source guid.
	/// </summary>
	private readonly Dictionary<string, List<IEvent<MaterialCreateData>>> SourceGuidToPendingEvents = new();

	public MaterialDatasController(IMaterialDatas materialDatas, IMaterialLibrary materialLibrary, IProjectObjectController projectObjectController, IProjectObjectManager projectObjectManager, IEventSourcingApi eventSourcingApi, ISelection selection)
	{
		this.MaterialDatas = materialDatas;
		this.MaterialLibrary = materialLibrary;
		this.ProjectObjectController = projectObjectController;
		this.ProjectObjectManager = projectObjectManager;
		this.EventSourcingApi = eventSourcingApi;
		this.Selection = selection;

		ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
		ProjectObjectController.OnProjectObjectRemoved += MaterialDatas.OnProjectObjectRemoved;
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged += OnAllProjectObjectsLoaded;

		MaterialLibrary.OnItemLoaded += OnMaterialLoaded;
		MaterialLibrary.OnInitialized(OnLibraryInitialized);
	}

	/// <summary>
	/// Handlers are added here, not in the constructor, so no create or delete event is applied
	/// until this is called. Dispose removes them.
	/// </summary>
	public void RegisterEventCallbacks()
	{
		EventSourcingApi.Callbacks.Add<MaterialCreateData>(OnCreateMaterial);
		EventSourcingApi.Callbacks.Add<MaterialDeleteData>(OnDeleteMaterial);
	}

	public void Dispose()
	{
		ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
		ProjectObjectController.OnProjectObjectRemoved -= MaterialDatas.OnProjectObjectRemoved;
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= OnAllProjectObjectsLoaded;

		MaterialLibrary.OnItemLoaded -= OnMaterialLoaded;

		this.EventSourcingApi.Callbacks.Remove<MaterialCreateData>();
		this.EventSourcingApi.Callbacks.Remove<MaterialDeleteData>();
	}

	private void OnMaterialLoaded(MaterialMetaData material)
	{
		if (material?.Material != null)
		{
			// For a guid already present, GetOrCreateData returns the existing entry, so a
			// material loaded twice keeps one MaterialData.
			MaterialDatas.GetOrCreateData(MaterialLibrary, material);
		}
	}

	private void OnLibraryInitialized()
	{
		foreach (var data in MaterialLibrary.AllItems)
		{
			MaterialDatas.Add(new MaterialData(MaterialLibrary, data, data.GUID, false, false));
		}
	}
	public void Create(MaterialCreateData data)
	{
		if (!MaterialPreferences.MaterialsEnabled)
		{
			return;
		}

		// Stored before sending so that when OnCreateMaterial applies this guid, the new material
		// ends up selected.
		_newlyCreatedMaterialGuid = data.InstanceGuid;
		EventSourcingApi.SendEvent(data.InstanceGuid, data);
	}

	private void OnCreateMaterial(IEvent<MaterialCreateData> iEvent)
	{
		if (!MaterialPreferences.MaterialsEnabled)
		{
			return;
		}

		var data = iEvent.Data;

		// Case 1: The material already exist (we only care if it's a copy)
		if (!MaterialDatas.TryGetValue(data.InstanceGuid, out var material))
		{
			// Case 2: The parent still exist so we clone from it
			if (MaterialDatas.TryGetValue(data.SourceGuid, out var targetMaterial))
			{
				CloneAndApplyCreateMaterial(data, targetMaterial);
				return;
			}
			// The source is missing. While project objects are still loading, the event is queued
			// for OnProjectObjectLoaded to replay. After loading it is ignored.
			if (!ProjectObjectController.AllProjectObjectsLoaded.Value)
			{
				if (!SourceGuidToPendingEvents.TryGetValue(data.SourceGuid, out var list))
				{
					list = new List<IEvent<MaterialCreateData>>();
					SourceGuidToPendingEvents[data.SourceGuid] = list;
				}
				list.Add(iEvent);
			}
		}
		else if (material.IsCopy)
		{
			// An existing copy is updated in place, and the change is raised explicitly because
			// nothing is added. An existing non-copy is left alone.
			ApplyCreateMaterial(data, material);
			MaterialDatas.InvokeCollectionModified();
		}
	}

	private void CloneAndApplyCreateMaterial(MaterialCreateData data, MaterialData material)
	{
		// The clone takes the event's instance guid, so with source A and instance B the new entry
		// is stored under B.
		material = material.Clone(data.InstanceGuid);
		ApplyCreateMaterial(data, material);
		MaterialDatas.Add(material);
	}

	private void ApplyCreateMaterial(MaterialCreateData data, MaterialData material)
	{
		material.Name = data.Name;
		material.Color = data.Color.ToColor();
		material.IsDoubleSided = data.DoubleSided;
		material.IsTriplanar = data.Triplanar;
		material.IsTriplanarWorldSpace = data.TriplanarWorldSpace;
		material.OnPropertiesChanged();
		if (_newlyCreatedMaterialGuid == data.InstanceGuid)
		{
			_newlyCreatedMaterialGuid = null;
			Selection.SetContents(material);
		}
	}

	private void OnProjectObjectLoaded(IProjectObject projectObject)
	{
		SubObjectMaterials subObjectMaterials = projectObject.SubObjectMaterials;
		for (int r = 0; r < subObjectMaterials.RendererCount; r++)
		{
			SubObjectMeshes subObjectMeshes = subObjectMaterials.GetRendererInfo(r);
			for (int i = 0; i < subObjectMeshes.MaterialDatas.Count; i++)
			{
				MaterialData materialData = subObjectMeshes.MaterialDatas[i];
				// Remove takes the list out before replay, so each held event replays once here. A
				// replay that still finds no source queues into a fresh list.
				if (SourceGuidToPendingEvents.Remove(materialData.Guid, out var events))
				{
					// Let's just replay it
					foreach (var pending in events)
					{
						OnCreateMaterial(pending);
					}
				}
			}
		}
	}

	private void OnAllProjectObjectsLoaded()
	{
		// After this, OnCreateMaterial stops queuing, so anything still held here could never be
		// replayed.
		SourceGuidToPendingEvents.Clear();
	}

	public void Delete(string materialGuid)
	{
		if (!MaterialPreferences.MaterialsEnabled)
		{
			return;
		}

		// The material leaves the selection now but stays in MaterialDatas until the delete event
		// is handled.
		if (MaterialDatas.TryGetValue(materialGuid, out var material))
		{
			Selection.Remove(material);
		}

		// Raised even for an unknown guid, in which case subscribers receive null.
		OnSendDelete?.Invoke(material);

		var data = new MaterialDeleteData { Deleted = true };

		EventSourcingApi.SendEvent(materialGuid, data);
	}

	private void OnDeleteMaterial(IEvent<MaterialDeleteData> iEvent)
	{
		if (!MaterialPreferences.MaterialsEnabled)
		{
			return;
		}

		if (!iEvent.Data.Deleted)
		{
			return;
		}

		var objectId = iEvent.ObjectId;
		MaterialDatas.Remove(objectId);
	}
}
