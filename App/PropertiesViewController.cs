/*
 * Base controller that forwards category display, clearing and the OnCancelOnce event to an
 * IBimPropertiesView, and leaves view activation to subclasses.
 */
using System;
using System.Collections.Generic;


public abstract class PropertiesViewController : IPropertiesViewController
{
	public event Action OnCancelOnce
	{
		// Handlers are subscribed directly on the view's event, so the view is what raises them.
		add => PropertiesView.OnCancelOnce += value;
		remove => PropertiesView.OnCancelOnce -= value;
	}

	public readonly IBimPropertiesView PropertiesView;

	public PropertiesViewController(IBimPropertiesView propertiesView)
	{
		PropertiesView = propertiesView;
	}

	public void ShowCategories(List<BimCategory> categories)
	{
		PropertiesView.ShowCategories(categories);
	}

	public abstract void SetViewActive(bool active);

	public virtual void ClearView()
	{
		PropertiesView.ClearView();
	}
}
