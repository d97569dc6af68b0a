/*
 * Declares the programme menu component: it raises create, load, remove, refresh, export and
 * import requests and switches which buttons are shown.
 */
using System;
using Deets;
using VALVIDEX.Controller;

public interface IProgrammeMenuView : IComponent
{
    event Action OnCreateProgramme;
    event Action OnLoadProgramme;
    event Action OnRemoveProgramme;
    event Action OnRefreshProgramme;
    event Action OnExportProgramme;
    event Action OnImportProgramme;

    void HideAllButtons();
    void Clear();
    void SetCreatedButtonsActive();
	void SetLoadedItems();
}
