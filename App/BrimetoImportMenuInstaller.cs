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
        // This needs an IImportBreadCrumb component in this window (on a child: it is switched off when signed out).
        BindFromComponent<IImportBreadCrumb>();
        BindNewInstance<BrimetoViewController>();
    }
}
