/*
 * Deletes the selected materials by guid through the material data controller. Only materials
 * flagged IsCopy pass the filter, and deletion is offered only while
 * MaterialPreferences.MaterialsEnabled is true.
 */
using System.Collections.Generic;

public class MaterialsDeleteController : DeleteHandler<MaterialData>, IMaterialsDeleteController
{
    private readonly IMaterialDatasController _materialsDataController;
    public override DeletePriority Priority => DeletePriority.Materials;
    public override Feature Feature => Features.Materials;

    public MaterialsDeleteController(
        IDeleteManager deleteManager,
        IMaterialSelection materialSelection,
        IMaterialDatasController materialsDataController
    ) : base(deleteManager, materialSelection)
    {
        _materialsDataController = materialsDataController;
    }

    /// <summary>
    /// The preference is read on each call, so toggling it takes effect without rebuilding the
    /// handler.
    /// </summary>
    protected override bool CanDelete() => MaterialPreferences.MaterialsEnabled;

    public override IEnumerable<MaterialData> FilterDeletableItems(IEnumerable<MaterialData> materials)
    {
        foreach (var material in materials)
        {
            // Non-copy materials are dropped, so a selection made only of originals leaves nothing
            // to delete.
            if (material.IsCopy)
            {
                yield return material;
            }
        }
    }

    protected override void OnDelete(IEnumerable<MaterialData> materials)
    {
        foreach (var material in materials)
        {
            _materialsDataController.Delete(material.Guid);
        }
    }
}
