/*
 * Installs SequencesMenuController through the shared selectable-menu installer, gated by the
 * Sequences feature.
 */
using Zenject;

public class SequencesMenuInstaller : SelectableMenuInstaller<SequencesMenuController>
{
    protected override Feature Feature => Features.Sequences;
}
