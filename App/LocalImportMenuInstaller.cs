/*
 * Installs the local import menu controller under the ProjectFile feature.
 */
using Zenject;

public class LocalImportMenuInstaller : SelectableMenuInstaller<LocalImportMenuController>
{
    protected override Feature Feature => Features.ProjectFile;
}
