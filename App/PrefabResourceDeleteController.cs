/*
 * Handles deletion of resource data that are prefab definitions, and warns in the dialog how many
 * placed instances go with them. The filter keeps only PrefabDefinition entries. ConfigureDialog
 * sums their instance counts for the message. OnDelete passes each definition with its current
 * instances to the prefab definitions controller.
 */
using System.Collections.Generic;
using Deets;
using TELSANIA.Resources;
using Zenject;

public class PrefabResourceDeleteController : DeleteHandler<ResourceData>, IResourcePrefabDeleteController
{
    public readonly IPrefabDefinitionsCreateController PrefabDefinitionsController;
    public readonly IPrefabInstances PrefabInstances;

    public override DeletePriority Priority => DeletePriority.ResourceData;
    public override Feature Feature => Features.Resources;

    public PrefabResourceDeleteController(IDeleteManager deleteManager, IResourceDataSelection resourcePrefabSelection, IPrefabDefinitionsCreateController prefabDefinitionsController, IPrefabInstances prefabInstances) : base(deleteManager, resourcePrefabSelection)
    {
        PrefabDefinitionsController = prefabDefinitionsController;
        PrefabInstances = prefabInstances;
    }

    public override IEnumerable<ResourceData> FilterDeletableItems(IEnumerable<ResourceData> resources)
    {
        foreach (var resource in resources)
        {
            // Other resource data types are dropped here, so a selection with no prefab
            // definitions ends the request without a dialog.
            if (resource is PrefabDefinition)
            {
                yield return resource;
            }
        }
    }

    protected override void ConfigureDialog(IUserInputView dialog, IEnumerable<ResourceData> resources, Reference<bool> didDelete)
    {
        // Example: two definitions with 3 and 2 placed instances show "Number of instances: 5".
        var instanceCount = 0;
        foreach (var resource in resources)
        {
            if (resource is PrefabDefinition prefabDefinition)
            {
                var instances = PrefabInstances.GetInstances(prefabDefinition);
                instanceCount += instances.Count;
            }
        }

        dialog.Title = GetDeleteConfirmationTitle(resources);
        // Replaces the base body text, so even a single definition shows the warning and the
        // count.
        dialog.AddMultiLineTextField("This will also delete all instances of the prefab and can't be undone.").Set($"Number of instances: {instanceCount}");
        dialog.AddButton(DeleteVerb, () =>
        {
            OnDelete(resources);
            didDelete.value = true;
            dialog.Hide();
        }, dontHide: true);
        dialog.AddCancelButton();
    }

    protected override void OnDelete(IEnumerable<ResourceData> resources)
    {
        foreach (var resource in resources)
        {
            if (resource is PrefabDefinition definition)
            {
                // Instances are looked up again at delete time rather than reused from the
                // dialog's count.
                var instances = PrefabInstances.GetInstances(definition);

                // The success callback does nothing; only a failure is logged, with the
                // definition.
                PrefabDefinitionsController.Delete(definition, instances, item => { },
                    () => { Log.Error("Failed to delete prefab: " + definition); });
            }
        }
    }
}
