/*
 * Cloud-backed library of material metadata. The overrides map items onto the base class: the name
 * serves as the model path, an item counts as loaded once its Material is set, and import goes
 * through ImportMaterialAsync from the library Directory.
 */
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

public class MaterialLibrary : CloudModelLibrary<MaterialMetaData>, IMaterialLibrary
{
	public override string DefaultDirectory => LorsaniaFolders.MaterialsFolder;
	public override FileLibraryAPI FileLibraryAPI => LorsaniaCloud.MaterialsAPI;
	public override string ApiName => "Materials";

	public override string GetName(MaterialMetaData item) => item.Name;
	public override string GetGuid(MaterialMetaData item) => item.GUID;
	public override string GetModelPath(MaterialMetaData item) => item.Name;
	public override string GetThumbnailPath(MaterialMetaData item) => item.ThumbnailPath;
	public override bool IsModelLoaded(MaterialMetaData item) => item.Material != null;
	public override System.Threading.Tasks.Task ImportModelAsync(MaterialMetaData item) => item.ImportMaterialAsync(Directory);

	public MaterialLibrary(IMainToken mainToken, IEnvironments environments) : base(mainToken, environments)
	{
		// Initialization only happens if materials are enabled when the library is constructed.
		if (MaterialPreferences.MaterialsEnabled.Value)
		{
			Initialize();
		}
	}
}
