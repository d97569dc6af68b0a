/*
 * Shows the invalid-license popup with a website button and one other button, which either returns
 * to project login or just closes the popup. Only one such popup is tracked at a time.
 */
using System;

public class LicenseAlertControllerPC : LicenseAlertController
{
    private IUserInputView _userInputView;


    public LicenseAlertControllerPC(ILicensing licensing, ISceneManager sceneManager, IProjectController projectController) : base(licensing, sceneManager, projectController)
    {
    }

    protected override void ShowPopup(string email)
    {
        CreateViewPopupWithAction(email, "Return to login",() =>   {
            ProjectController.ReturnToProjectLogin(false);
        });
    }

    protected override void ShowProjectLoginPopup(string email)
    {
        CreateViewPopupWithAction(email, "Okay", () => {
        });
    }

    private void CreateViewPopupWithAction(string email, string buttonMessage, Action action)
    {
        // While a popup from this class is still tracked, further requests are dropped instead of
        // stacking popups.
        if (_userInputView != null)
        {
            return;
        }

        // Appended to the caller's action, so pressing that button clears the field and lets the
        // next request open a popup again.
        action += () => _userInputView = null;

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = $"Invalid License: {email}";
        _userInputView.AddMultiLineTextField("Please visit our website or contact sales@vendor.example to purchase or renew your license.");
        _userInputView.AddButton(buttonMessage, action);
        _userInputView.AddButton("Open Website", OpenWebsite);
    }
}
