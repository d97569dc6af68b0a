/*
 * Installs ARMenuController through the shared selectable menu installer, tied to
 * Features.ARViews.
 */
using Zenject;

public class ARMenuInstaller : SelectableMenuInstaller<ARMenuController>
{
	protected override Feature Feature => Features.ARViews;
}
