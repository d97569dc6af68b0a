using Zenject;
using UnityEngine;

public class BimImportMenuInstaller : SelectableMenuInstaller<BimImportMenuController>
{
    /// <summary>
    /// These are assigned in the inspector and injected into the controller.
    /// </summary>
    [field: SerializeField] public ImportMenuIcons ImportMenuIcons { get; private set; }
    protected override Feature Feature => Features.Bim360;

    public override void InstallBindings()
    {
        base.InstallBindings();
        BindFromInstance(ImportMenuIcons);
        // The breadcrumb component has to be on this object for it to bind.
        BindFromComponent<IImportBreadCrumb>();
        BindNewInstance<Bim360ViewController>();
    }
}
