/*
 * Two contracts: IAuthTokens groups three authentication APIs with clear-all and startup calls.
 * IAuthenticationApi describes one token source that can authenticate a UnityWebRequest, expose
 * the access token and user id, and notify listeners registered as four callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public interface IAuthTokens
{
    /// <summary>
    /// When the system is starting
    /// </summary>
    public event Action OnStarted;
    IAuthenticationApi MainToken { get; }
    IAuthenticationApi Bim360 { get; }
    IAuthenticationApi Brimeto { get; }
    void ClearAllTokens();
    void Startup();
}

public interface IAuthenticationApi
{
    /// <summary>
    /// Composite format string with {0} as the token slot; Authenticate's default format argument
    /// repeats this literal.
    /// </summary>
    const string BearerFormat = "Bearer {0}";
    void Startup();
    void AddListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed);
    void RemoveListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed);
    void BeginAuthentication();
    bool IsAuthenticated();
    void Authenticate(UnityWebRequest unityWebRequest, string format = "Bearer {0}");
    string GetAccessToken();
    string GetUserId();
    void ClearToken();
    void GetProfilePicture(Action<Texture> onProfilePictureDownloaded);
}
