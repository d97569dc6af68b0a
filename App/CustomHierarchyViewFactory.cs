/*
 * Popup factory that ties ICustomHierarchyView to the CustomHierarchyView component.
 */
using WinDocky;

public class CustomHierarchyViewFactory : PopupFactory<ICustomHierarchyView, CustomHierarchyView>
{
}
