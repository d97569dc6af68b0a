using System.Collections.Generic;

public class MaterialDatas : EventfulDictionary<string, MaterialData>, IMaterialDatas
{
	/// <summary>
	/// If true, there are now materials to use so there is no need to
	/// continue trying to initialise any materials. Also, the project's
	/// materials are now loaded into this instance, if there were any.
	/// </summary>
	public bool AreMaterialsInitialised { get; set; } = false;

	public void Add(MaterialData data) => Add(data.Guid, data);

	public MaterialData GetOrCreateData(IMaterialLibrary library, MaterialMetaData material)
	{
		// A guid already present returns the existing entry, so repeated library loads never make
		// a second data for one material.
		if (TryGetValue(material.GUID, out var result))
		{
			return result;
		}

		result = new MaterialData(library, material, material.GUID, false, false);
		Add(result);
		return result;
	}

	public void OnProjectObjectRemoved(IProjectObject projectObject)
	{
		foreach (var kvp in this)
		{
			kvp.Value.AssignedInstanceIds.Remove(projectObject);
		}

		SubObjectMaterials subObjectMaterials = projectObject.SubObjectMaterials;
		for (int i = 0; i < subObjectMaterials.RendererCount; i++)
		{
			// Each renderer's first material is keyed by its own guid and removed along with the
			// object. This throws if a renderer has no material datas.
			Remove(subObjectMaterials.GetRendererInfo(i).MaterialDatas[0].Guid);
		}
	}
}
