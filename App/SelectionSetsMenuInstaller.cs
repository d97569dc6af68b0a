/*
 * Installs SelectionSetsMenuController through the shared selectable-menu installer, gated by the
 * SelectionSets feature.
 */
using Zenject;


public class SelectionSetsMenuInstaller : SelectableMenuInstaller<SelectionSetsMenuController>
{
    protected override Feature Feature => Features.SelectionSets;
}
