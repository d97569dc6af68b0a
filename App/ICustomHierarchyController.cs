/*
 * Edits a hierarchy parent node and calls the preUpdate, postUpdate and onClose hooks.
 */
using System;

public interface ICustomHierarchyController
{
	void EditCustomHierarchy(HierarchyParentNode parentNode, Action preUpdate, Action postUpdate, Action onClose);
}
