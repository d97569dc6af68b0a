/*
 * Declares showing BIM property categories, toggling and clearing the view, and a cancel event.
 */
using System;
using System.Collections.Generic;

public interface IPropertiesViewController
{
    event Action OnCancelOnce;

    void ShowCategories(List<BimCategory> categories);
    void SetViewActive(bool active);
    void ClearView();
}
