/*
 * Installs AnnotationsMenuController through the shared selectable menu installer, tied to
 * Features.Annotations.
 */
using Zenject;

public class AnnotationsMenuInstaller : SelectableMenuInstaller<AnnotationsMenuController>
{
	protected override Feature Feature => Features.Annotations;
}
