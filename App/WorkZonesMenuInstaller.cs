/*
 * Installs the work-zones menu controller under the Shapes feature and binds its serialized icon
 * set so the controller can receive it.
 */
using UnityEngine;
using Zenject;

public class WorkZonesMenuInstaller : SelectableMenuInstaller<WorkZonesMenuController>
{
	[field: SerializeField] public WorkZonesMenuIcons Icons { get; private set; }

	protected override Feature Feature => Features.Shapes;

	public override void InstallBindings()
	{
		base.InstallBindings();
		BindFromInstance(Icons);
	}
}
