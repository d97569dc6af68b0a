/*
 * Installs PathsMenuController through the shared selectable-menu installer, gated by the Shapes
 * feature.
 */
using UnityEngine;
using Zenject;

public class PathsMenuInstaller : SelectableMenuInstaller<PathsMenuController>
{
    protected override Feature Feature => Features.Shapes;
}
