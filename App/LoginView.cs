/*
 * Forwards Unity UI control callbacks to plain C# events and switches the menu between a
 * signed-out and a signed-in layout. Awake hooks each control to its matching event, then calls
 * Signout so the view starts signed out. Authenticated and Signout decide which buttons are
 * visible. EnableAdminToggle and SetRegionDropdownOptions set values without notifying, so only
 * user input raises OnAdminModeChanged or OnRegionChanged.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The login menu: region choice, sign-in and sign-out, the signed-in user, admin toggle, offline
/// and continue.
/// </summary>
public class LoginView : MonoBehaviour, ILoginView
{
    [field: SerializeField] public TMP_Dropdown RegionDropdown { get; private set; }
    [field: SerializeField] public Button SigninButton { get; private set; }
    [field: SerializeField] public Button SignoutButton { get; private set; }
    [field: SerializeField] public Button ContinueButton { get; private set; }
    [field: SerializeField] public Button OfflineButton { get; private set; }
    [field: SerializeField] public Button LinkButton { get; private set; }
    [field: SerializeField] public Toggle AdminToggle { get; private set; }
    [field: SerializeField] public TMP_Text UserText { get; private set; }
    [field: SerializeField] public TMP_Text StatusText { get; private set; }
    [field: SerializeField] public RawImage ProfilePicture { get; private set; }

    /// <summary>
    /// Each event starts with an empty handler, so the listeners below can invoke it without a null
    /// check even when nothing has subscribed.
    /// </summary>
    public event Action OnOfflineClicked = () => { };
    public event Action<bool> OnAdminModeChanged = _ => { };
    public event Action<int> OnRegionChanged = _ => { };
    public event Action OnContinueClicked = () => { };
    public event Action OnOpenLink = () => { };
    public event Action OnSignin = () => { };
    public event Action OnSignout = () => { };
    public event Action OnSignoutButtonClicked = () => { };

    protected virtual void Awake()
    {
        // Each lambda reads the event when the control fires, so subscribers added after Awake are
        // still reached.
        RegionDropdown.onValueChanged.AddListener(index => OnRegionChanged(index));
        SigninButton.onClick.AddListener(() => OnSignin());
        SignoutButton.onClick.AddListener(() => OnSignoutButtonClicked());
        ContinueButton.onClick.AddListener(() => OnContinueClicked());
        OfflineButton.onClick.AddListener(() => OnOfflineClicked());
        LinkButton.onClick.AddListener(() => OnOpenLink());
        AdminToggle.onValueChanged.AddListener(value => OnAdminModeChanged(value));
        // The view starts in the signed-out layout, and Authenticated must be called to show
        // Continue and Offline.
        Signout();
    }

    public void EnableAdminToggle(bool isEnabled, bool currentValue)
    {
        AdminToggle.gameObject.SetActive(isEnabled);
        // This sets the toggle without raising OnAdminModeChanged.
        AdminToggle.SetIsOnWithoutNotify(currentValue);
    }

    public void SetRegionDropdownOptions(string[] options, string currentRegionName)
    {
        RegionDropdown.ClearOptions();
        RegionDropdown.AddOptions(options.ToList());
        // If the current name is missing, IndexOf returns -1 and Max picks 0. For example, with
        // options EU and US and current APAC, EU is shown.
        RegionDropdown.SetValueWithoutNotify(Math.Max(0, Array.IndexOf(options, currentRegionName)));
    }

    /// <summary>
    /// Signed in: the user shows and the menu can be continued into.
    /// </summary>
    public void Authenticated(string userId)
    {
        // The admin toggle is left unchanged here, and its visibility comes only from
        // EnableAdminToggle.
        UserText.text = userId;
        StatusText.text = string.Empty;
        SigninButton.gameObject.SetActive(false);
        SignoutButton.gameObject.SetActive(true);
        ContinueButton.gameObject.SetActive(true);
        OfflineButton.gameObject.SetActive(true);
    }

    public void Refreshing() => StatusText.text = "Refreshing sign-in...";

    public void Refreshed() => StatusText.text = string.Empty;

    public void SetProfilePicture(Texture texture) => ProfilePicture.texture = texture;

    public void Signout()
    {
        UserText.text = string.Empty;
        StatusText.text = string.Empty;
        // This drops any texture set through SetProfilePicture.
        ProfilePicture.texture = null;
        SigninButton.gameObject.SetActive(true);
        SignoutButton.gameObject.SetActive(false);
        ContinueButton.gameObject.SetActive(false);
        OfflineButton.gameObject.SetActive(false);
        AdminToggle.gameObject.SetActive(false);
    }
}
