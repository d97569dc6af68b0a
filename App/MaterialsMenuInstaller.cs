/*
 * Installs the materials menu controller under the Materials feature.
 */
using Zenject;

public class MaterialsMenuInstaller : SelectableMenuInstaller<MaterialsMenuController>
{
    protected override Feature Feature => Features.Materials;
}
