/*
 * Installs the project menu controller, gated on the LiveAsBuilt feature.
 */
using UnityEngine;
using Zenject;

public class LabProjectMenuInstaller : SelectableMenuInstaller<LabProjectMenuController>
{
    protected override Feature Feature => Features.LiveAsBuilt;
}
