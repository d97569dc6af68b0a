using UnityEngine;

/// <summary>
/// Thin wrapper that exposes the docked toggle popup through the IFolderLocationPopup interface.
/// </summary>
public class FolderLocationPopup : ComponentWrapper<WinDocky.TogglePopupContent>, IFolderLocationPopup
{
    public void Show()
    {
        // Ensure that the popup is visible by setting the toggle to "on".
        Target.Toggle.isOn = true;
    }    
}
