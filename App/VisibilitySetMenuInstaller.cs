/*
 * Installs VisibilitySetMenuController through the shared selectable menu installer, tied to
 * Features.VisibilitySets.
 */
using Zenject;

public class VisibilitySetMenuInstaller : SelectableMenuInstaller<VisibilitySetMenuController>
{
	protected override Feature Feature => Features.VisibilitySets;
}
