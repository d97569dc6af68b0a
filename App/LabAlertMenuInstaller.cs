/*
 * Installs the alert menu controller, gated on the LiveAsBuilt feature.
 */
using UnityEngine;
using Zenject;

public class LabAlertMenuInstaller : SelectableMenuInstaller<LabAlertMenuController>
{
    protected override Feature Feature => Features.LiveAsBuilt;
}
