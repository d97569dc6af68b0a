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
        // The breadcrumb component has to be in this window for it to bind (on a child: it is switched off when signed out).
        BindFromComponent<IImportBreadCrumb>();
        BindNewInstance<Bim360ViewController>();
    }
}
