/*
 * A resource detail view that raises edit, accept, reset, copy and paste events, shows a resource
 * as read-only or editable, and writes edits back.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public interface IResourcesAdvancedView : IResourcesDataView
{
    event Action OnEditButton;
    event Action OnAcceptButton;
    event Action OnResetButton;
    event Action OnCopyButton;
    event Action OnPasteButton;

    void SetPasteButtonInteractable(bool isInteractable);
    /// <summary>
    /// Writes the view's values into the given resource.
    /// </summary>
    void ApplyTo(ProgrammeResource resource);
    void SetContent(ProgrammeResource programmeResource, bool readOnly);
}
