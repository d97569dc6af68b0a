/*
 * Login screen contract: the view raises events for user actions such as offline, region, admin
 * toggle, sign-in and sign-out. It takes state back through region options, authentication,
 * refresh, profile picture and sign-out calls.
 */
using System;
using UnityEngine;

public interface ILoginView
{
    event Action OnOfflineClicked;
    event Action<bool> OnAdminModeChanged;
    event Action<int> OnRegionChanged;
    event Action OnContinueClicked;
    event Action OnOpenLink;
    event Action OnSignin;
    event Action OnSignout;
    event Action OnSignoutButtonClicked;

    void EnableAdminToggle(bool isEnabled, bool currentValue);
    void SetRegionDropdownOptions(string[] options, string currentRegionName);
    void Authenticated(string userId);
    void Refreshed();
    void Refreshing();
    void SetProfilePicture(Texture texture);
    void Signout();
}
