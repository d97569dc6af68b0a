/*
 * Popup for updating a project. It fills defaults from project data and a grid offset from CRS
 * data, and reports accept with update data. Name uniqueness and the CRS code come back through
 * Func events, which return the last subscribed handler's result. It also reports CRS clearing,
 * CRS lookup and latitude or longitude changes.
 */
using System;

public interface IUpdateProjectView : IPopup
{
    event OnUpdateProjectDelegate OnAcceptButtonClick;
    event Func<string, bool> CheckNameIsNotUnique;
    event Action OnClearCRS;
    event Action OnCRSLookupClicked;
    event Func<string> GetCRSCode;
    event Action<string> OnLookupCRSCodeChanged;
    event Action<double, double> OnLatLongChanged;
    void SetDefaultValues(ProjectData projectData);
    void SetGridOffset(CRSData data);
    double GetCurrentLatitude();
    double GetCurrentLongitude();
    void ClearOffSets();

    public delegate void OnUpdateProjectDelegate(ProjectUpdateData data);
}
