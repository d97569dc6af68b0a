/*
 * Installs AutomationsMenuController through the shared selectable menu installer, tied to
 * Features.Automations.
 */
using Zenject;

public class AutomationsMenuInstaller : SelectableMenuInstaller<AutomationsMenuController>
{
	protected override Feature Feature => Features.Automations;
}
