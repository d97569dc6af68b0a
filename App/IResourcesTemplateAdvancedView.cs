/*
 * Shows a resource template's data and raises an event on delete.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public interface IResourcesTemplateAdvancedView : IResourcesDataView
{
    event Action OnDeleteButton;
    void SetContent(ResourceData resource);
}
