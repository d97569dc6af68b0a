/*
 * Pairs the IUpdateProjectView interface with its UpdateProjectView component for the generic
 * popup factory.
 */
using Lorsania;

public class UpdateProjectViewFactory : PopupFactory<IUpdateProjectView, UpdateProjectView>
{
}
