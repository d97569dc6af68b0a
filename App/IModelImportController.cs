/// <summary>
/// Imports the selected models at a given transform.
/// </summary>
public interface IModelImportController {
	void ImportSelectedModels(VbTransform transform);
}
