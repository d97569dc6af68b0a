using Zenject;
using UnityEngine;

public class BrimetoImportMenuInstaller : SelectableMenuInstaller<BrimetoImportMenuController>
{
    [field: SerializeField] public ImportMenuIcons ImportMenuIcons { get; private set; }
    protected override Feature Feature => Features.BrimetoConnect;

    public override void InstallBindings()
    {
        base.InstallBindings();
        BindFromInstance(ImportMenuIcons);
        // This needs an IImportBreadCrumb component on the same object.
        BindFromComponent<IImportBreadCrumb>();
        BindNewInstance<BrimetoViewController>();
    }
}
