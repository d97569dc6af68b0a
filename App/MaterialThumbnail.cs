/*
 * Material thumbnails prefer a 256-pixel preview rendered from an already loaded material over
 * loading the saved thumbnail file.
 */
using UnityEngine;

public class MaterialThumbnail : CloudModelThumbnail<MaterialMetaData>
{
	public MaterialThumbnail(IMaterialLibrary library, MaterialMetaData data) : base(library, data) { }
	
	protected override void LoadFromFile()
	{
		if (Library != null && Library.IsModelLoaded(Data))
		{
			OnMaterialModified(Data.Material);
			return;
		}
		base.LoadFromFile();
	}

	public bool OnMaterialModified(Material material)
	{
		// Handle case where trying to set again while it's still loading.
		if (!WantsThumbnail || IsLoading)
		{
			return false;
		}

		var texture = TextureUtilities.CreatePreview(material, 256);
		texture.name = Data.Name;
		SetThumbnail(texture);

		return true;
	}
}
