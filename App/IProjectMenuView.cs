/*
 * Declares the project menu. It has a list of project items with load, delete, clone and rename
 * buttons; a create-project panel with address, location and coordinate reference inputs; search
 * and sort filters; an archive section with bulk restore and delete; and the user's profile
 * display. Events carry user input out, and the Set and Clear methods push state back in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static IProjectMenuView;

public interface IProjectMenuView
{
    event OnCreateProjectDelegate OnAcceptButtonClicked;
    event OnCloneProjectDelegate OnCloneButtonClicked;
    event OnCloneRenameDelegate OnRenameButtonClicked;
    event Action<double, double, double> OnAddressChanged;
    /// <summary>
    /// Has the same parameter types as SetLocation: two doubles and a bool.
    /// </summary>
    event Action<double, double, bool> OnLocationChanged;
    event Action<bool> OnCreateProjectPanelStateChanged;
    event Action OnLoadProject;
    event Action OnDeleteProject;
    event Action<string> OnTextFilterSet;
    event Action<bool> OnDeletedFilterToggled;
    event Action<bool> OnAZFilterToggled;
    event Action<bool> OnLastAccessedFilterToggled;
    event Action OnSelectAllArchivedClicked;
    event Action OnDeselectAllArchivedClicked;
    event Action OnRestoreAllArchivedClicked;
    event Action OnDeleteAllArchivedClicked;
    event Action OnLogoClicked;
    event Action OnCRSLookupClicked;
    event Action OnClearCRS;
    event Action<string> OnLookupCRSCodeChanged;
    /// <summary>
    /// When a Func event has several handlers, invoking it returns only the last handler's value.
    /// </summary>
    event Func<string> GetCRSCode;

    void SetProfilePicture(Texture texture);
    void SetUserLabel(string userID);
    void ClearAddressInputField();
    void AddItem(ProjectMenuProjectItemData data);
    void ClearView();
    void ClearCloneInput();
    void ClearSearch();
    void RefreshItems();
    void SetLoadButtonInteractable(bool isOn);
    void SetDeleteButtonInteractable(bool isOn);
    void SetCloneButtonInteractable(bool isOn);
    void SetRenameButtonInteractable(bool isOn);
    void SetArchiveContentActive(bool isOn);
    void SetRestoreDeleteButtonsInteractable(bool isOn);
    void SetLocation(double latitude, double longitude, bool moveCamera = true);
    void SetBlocker(bool isOn);
    /// <summary>
    /// The callback receives one of the option strings.
    /// </summary>
    void SetBaseMapDropdown(List<string> options, Action<string> onBaseLayerChanged);
    void ScrollToRowItem(ProjectMenuProjectItemData item);
    /// <summary>
    /// SetGridOffset fills the offsets from CRS data, and ClearOffSets empties them.
    /// </summary>
    void SetGridOffset(CRSData data);
    void ClearOffSets();
    void ResetTrashToggle();

    /// <summary>
    /// The clone and rename delegates have the same signature, but as separate types one cannot be
    /// assigned where the other is expected.
    /// </summary>
    public delegate void OnCloneProjectDelegate(string projectName);
    public delegate void OnCloneRenameDelegate(string projectName);
    public delegate void OnCreateProjectDelegate(ProjectCreateData data);
}
