/*
 * Binds this object's INotificationsView component and a new NotificationsViewController after the
 * base bindings.
 */
using UnityEngine;

public class NotificationsViewInstaller : VBMonoInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();
		this.BindFromComponent<INotificationsView>();
		this.BindNewInstance<NotificationsViewController>();
	}
}
